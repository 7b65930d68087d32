// Stand-in for RestSharp.Contrib, which no served RestSharp holds: the one member that the
// library calls, handing on to System.Web.HttpUtility. Compiled into the library by its project.
namespace RestSharp.Contrib
{
    public static class HttpUtility
    {
        public static string UrlEncode(string str)
        {
            return System.Web.HttpUtility.UrlEncode(str);
        }
    }
}
