// Stand-in for the four web services that the library reads, which can't be had here: the
// point-of-sale service (/pos/), the stock service (/stock/), the newer stock service (/stocknew/)
// and the reservation service (/reservation/), under one address. It serves the requests that the
// library sends over a JSON data file: it takes credentials only as the form of a POST to
// oauth/token, checks them and the tokens, picks records by organisation, kind, stock and date
// range, and pages them.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs.Services
{
    public class Server
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly JObject data;
        private readonly string address;
        private readonly Dictionary<string, HashSet<string>> tokens = new Dictionary<string, HashSet<string>>();

        /// <summary>
        /// Reads a data file keeping its dates as text, so records go out as they were written.
        /// </summary>
        public static JObject Parse(string json)
        {
            return JsonConvert.DeserializeObject<JObject>(json, new JsonSerializerSettings() { DateParseHandling = DateParseHandling.None });
        }

        public Server(string address, JObject data)
        {
            this.address = address.TrimEnd('/') + "/";
            this.data = data;
            listener.Prefixes.Add(this.address);
            listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        private void Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (HttpListenerException)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                int status = 200;
                JToken body;
                try
                {
                    NameValueCollection q = context.Request.QueryString;
                    if (context.Request.HttpMethod == "POST")
                        using (StreamReader form = new StreamReader(context.Request.InputStream))
                            q = HttpUtility.ParseQueryString(form.ReadToEnd());
                    body = Answer(context.Request.HttpMethod, context.Request.Url.AbsolutePath.Trim('/'), q);
                }
                catch (Exception e)
                {
                    body = null;
                    status = e is UnauthorizedAccessException ? 401 : e is KeyNotFoundException ? 404 : 400;
                }
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                byte[] bytes = Encoding.UTF8.GetBytes(body == null ? "" : body.ToString(Formatting.None));
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private JToken Answer(string method, string path, NameValueCollection q)
        {
            int slash = path.IndexOf('/');
            string service = slash < 0 ? path : path.Substring(0, slash);
            path = slash < 0 ? "" : path.Substring(slash + 1);
            JObject svc = data[service] as JObject;
            if (svc == null) throw new KeyNotFoundException(service);

            if (service == "reservation")
            {
                if (q["apikey"] != (string)svc["apikey"]) throw new UnauthorizedAccessException();
                if (path != "api/invoices") throw new KeyNotFoundException(path);
                List<JToken> invoices = InRange(svc["invoices"], "issueDate", Day(q["issueDateFrom"]), Day(q["issueDateTo"]));
                return new JObject(new JProperty("data", Page(invoices, q["page"], "50")), new JProperty("total", invoices.Count));
            }
            if (path == "oauth/token")
            {
                JToken c = svc["credentials"];
                if (method != "POST" || q["grant_type"] != "password" || q["client_id"] != (string)c["client_id"] || q["client_secret"] != (string)c["client_secret"]
                    || q["username"] != (string)c["username"] || q["password"] != (string)c["password"])
                    throw new UnauthorizedAccessException();
                string token = Guid.NewGuid().ToString("N");
                lock (tokens)
                {
                    if (!tokens.ContainsKey(service)) tokens[service] = new HashSet<string>();
                    tokens[service].Add(token);
                }
                return new JObject(new JProperty("access_token", token), new JProperty("refresh_token", Guid.NewGuid().ToString("N")), new JProperty("expires_in", 3600));
            }
            lock (tokens)
            {
                if (q["access_token"] == null || !tokens.ContainsKey(service) || !tokens[service].Contains(q["access_token"]))
                    throw new UnauthorizedAccessException();
            }

            Match m;
            if (service == "pos")
            {
                if (path == "api/v2/organization")
                {
                    JArray orgs = (JArray)svc["organizations"].DeepClone();
                    foreach (JObject org in orgs)
                        org["serverParameters"] = new JObject(new JProperty("fullAddress", address + "pos/"));
                    return Data(orgs);
                }
                if ((m = Regex.Match(path, @"^api/v2/organization/(\d+)/accounting/(invoice|invoiceAdvance|invoiceCorrection)$")).Success)
                {
                    List<JToken> invoices = InRange(Records(svc, m.Groups[2].Value, m.Groups[1].Value), "invoiceDates.dateIssue", Day(q["fromDate"]), Day(q["toDate"]));
                    return new JObject(new JProperty("data", Page(invoices, q["page"], q["size"])), new JProperty("total", invoices.Count));
                }
                if ((m = Regex.Match(path, @"^api/v2/organization/(\d+)/venueTerminal$")).Success)
                    return Data(Records(svc, "venueTerminal", m.Groups[1].Value).Take(int.Parse(q["size"])));
                if ((m = Regex.Match(path, @"^api/v2/organization/(\d+)/reportPOS$")).Success)
                    return Data(InRange(Records(svc, "reportPOS", m.Groups[1].Value), "closeDate", Day(q["fromDate"]), Day(q["toDate"])).Take(int.Parse(q["size"])));
                if ((m = Regex.Match(path, @"^api/v2/organization/(\d+)/report/(\d+)/general$")).Success)
                {
                    JToken details = svc["reportGeneral"] == null ? null : svc["reportGeneral"][m.Groups[2].Value];
                    if (details == null) throw new KeyNotFoundException(path);
                    return details;
                }
            }
            else if (service == "stock")
            {
                if (path == "api/me/organization")
                    return Data(svc["organizations"]);
                if ((m = Regex.Match(path, @"^api/v2/organization/(\d+)/stock$")).Success)
                    return Data(Records(svc, "stock", m.Groups[1].Value));
                if ((m = Regex.Match(path, @"^api/v2/organization/(\d+)/order(/purchase|/adjustment|/transfer)?$")).Success)
                {
                    string kind = m.Groups[2].Success ? m.Groups[2].Value.Substring(1) : "order";
                    return new JArray(Page(InRange(Records(svc, kind, m.Groups[1].Value), "dateDocument", Day(q["fromDate"]), Day(q["toDate"])), q["page"], q["size"]));
                }
                if ((m = Regex.Match(path, @"^api/v2/organization/(\d+)/report/order$")).Success)
                {
                    JToken byStock = svc["reportOrder"] == null ? null : svc["reportOrder"][m.Groups[1].Value];
                    JToken dates = byStock == null ? null : byStock[q["stock"]];
                    if (dates == null) return new JArray();
                    return new JArray(new JObject(new JProperty("dates", new JArray(InRange(dates, "date", Day(q["fromDate"]), Day(q["toDate"]))))));
                }
            }
            else if (service == "stocknew")
            {
                if (path == "api/me/organization")
                    return Data(svc["organizations"]);
                if ((m = Regex.Match(path, @"^api/(\d+)/invoices$")).Success)
                    return Data(Page(InRange(Records(svc, "invoices", m.Groups[1].Value), "dates.issue_date", Range(q["issue_date_range"], "dd.MM.yyyy")), q["page"], "500"));
                if ((m = Regex.Match(path, @"^api/(\d+)/purchase_orders$")).Success)
                    return Data(Page(InRange(Records(svc, "purchase_orders", m.Groups[1].Value), "purchased_at", Range(q["date_range"], "dd.MM.yyyy HH:mm")), q["page"], "500"));
            }
            throw new KeyNotFoundException(path);
        }

        private static JObject Data(IEnumerable<JToken> items)
        {
            return new JObject(new JProperty("data", new JArray(items.ToList())));
        }

        /// <summary>
        /// One organisation's records of one kind: data[service][kind][org], none where absent.
        /// </summary>
        private static IEnumerable<JToken> Records(JObject svc, string kind, string org)
        {
            JToken byOrg = svc[kind] == null ? null : svc[kind][org];
            return byOrg == null ? Enumerable.Empty<JToken>() : byOrg.Children();
        }

        private static DateTime Day(string text)
        {
            return DateTime.ParseExact(text, "yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        private static DateTime[] Range(string text, string format)
        {
            string[] bounds = text.Split(new[] { " - " }, StringSplitOptions.None);
            return new[] { DateTime.ParseExact(bounds[0], format, CultureInfo.InvariantCulture), DateTime.ParseExact(bounds[1], format, CultureInfo.InvariantCulture) };
        }

        private static List<JToken> InRange(IEnumerable<JToken> items, string datePath, params DateTime[] range)
        {
            return items.Where(i =>
            {
                DateTime d = DateTime.Parse((string)i.SelectToken(datePath), CultureInfo.InvariantCulture);
                return range[0] <= d && d < range[1];
            }).ToList();
        }

        private static IEnumerable<JToken> Page(IEnumerable<JToken> items, string page, string size)
        {
            int n = int.Parse(size);
            return items.Skip(int.Parse(page ?? "0") * n).Take(n);
        }
    }
}
