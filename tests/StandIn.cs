using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json.Linq;
using Stubs.Services;
using Xunit;

// Api keeps its settings and tokens in static fields, which every test shares.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace bradaLin.Tests
{
    /// <summary>
    /// The services' stand-in, started in-process on a free loopback port over
    /// stubs/Services/sample.json, with 500 more closed stock invoices so that they take two pages.
    /// </summary>
    public class StandIn : IDisposable
    {
        public readonly string Address;
        public readonly JObject Data;
        private readonly Server server;

        public StandIn()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Address = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            Data = Server.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "sample.json")));
            JArray invoices = (JArray)Data["stocknew"]["invoices"]["20"];
            for (int i = 0; i < 500; i++)
            {
                JToken copy = invoices[0].DeepClone();
                copy["id"] = 1000 + i;
                invoices.Add(copy);
            }
            server = new Server(Address, Data);
        }

        /// <summary>
        /// Points Api at the stand-in with the credentials of its data.
        /// </summary>
        public void Init()
        {
            JToken pos = Data["pos"]["credentials"], stock = Data["stock"]["credentials"], gs = Data["stocknew"]["credentials"];
            Api.InitPOS(Address + "pos/", (string)pos["username"], (string)pos["password"], (string)pos["client_id"], (string)pos["client_secret"], 1);
            Api.InitStock(Address + "stock/", (string)stock["username"], (string)stock["password"], (string)stock["client_id"], (string)stock["client_secret"], 10);
            Api.InitStockNew(Address + "stocknew/", (string)gs["username"], (string)gs["password"], (string)gs["client_id"], (string)gs["client_secret"]);
            Api.InitReservation(Address + "reservation/", (string)Data["reservation"]["apikey"]);
        }

        public void Dispose()
        {
            server.Stop();
        }
    }
}
