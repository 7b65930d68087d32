// Stand-in for the point-of-sale, stock, newer stock and reservation web services: starts
// Server on the address of --urls over the JSON data file of --data, until the process is ended.
using System;
using System.IO;
using System.Threading;

namespace Stubs.Services
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string urls = "http://127.0.0.1:5080", data = "stubs/Services/sample.json";
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--urls") urls = args[i + 1];
                else if (args[i] == "--data") data = args[i + 1];
            }
            new Server(urls, Server.Parse(File.ReadAllText(data)));
            Console.WriteLine("Services stand-in listening on " + urls.TrimEnd('/') + "/{pos,stock,stocknew,reservation}/");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
