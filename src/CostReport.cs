/*
 * Turns the stock service's order cost report for one organisation into Document records, one per
 * stock and reported day. GetDocuments first makes sure a stock token exists and loads the
 * organisation's stocks through StockInfo. It then queries the report once per stock and wraps
 * each Dates entry in a Document with a generated id and number, so CommonDocument can treat cost
 * lines like any stock document.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace bradaLin
{
    public class CostReport
    {
        public List<Dates> dates { get; set; }

        public static List<Document> GetDocuments(DateTime from, DateTime to,OrgInfo org)
        {
            List<Document> retval = new List<Document>();
            Api.GetStockToken();
            // Without a token the method returns an empty list instead of throwing.
            if (Api.StockToken!=null&&!String.IsNullOrEmpty(Api.StockToken.access_token))
            {
                String url = "api/v2/organization/" + org.id + "/report/order";
                // Each request asks for at most 500 rows. The date bounds are sent as yyyy-MM-dd,
                // so any time of day in from and to is dropped.
                int pagesize = 500;
                url += "?access_token=" + Api.StockToken.access_token + "&size=" +pagesize+ "&groups=ALL";
                
                url += "&fromDate=" + from.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)
                                        + "&toDate=" + to.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                
                // StockInfo.Stocks is read right after this call for the same organisation, so the
                // two must stay in this order.
                StockInfo.GetStockStocks(org.id);
                // One counter runs over all the organisation's stocks, so each document of the
                // report has an id of its own: 1, 2, 3...
                int idgen = 1;
                // The id counter restarts at 1 on every call, so ids are unique only within one
                // organisation's result.
                foreach(StockInfo st in StockInfo.Stocks)
                {
                    var client = new RestSharp.RestClient(Api.StockSerwer);

                    var request = new RestSharp.RestRequest(url+"&stock="+st.id, RestSharp.Method.GET);
                    var queryResult = client.Execute<List<CostReport>>(request);

                    var d = queryResult.Data;
                    foreach (CostReport rep in d)
                    {
                        foreach (bradaLin.Dates dat in rep.dates)
                        {
                            // The number joins the stock name, the day in the current culture's
                            // short date format and org.ID, so its text depends on the machine's
                            // regional settings.
                            Document x = new Document()
                            {
                                id = idgen,
                                dateCreate = dat.date,
                                dateDocument = dat.date,
                                closeDate = dat.date,
                                documentNumber = new documentNumber() { fullNumber = st.name+"/"+dat.date.ToShortDateString()+"/"+org.ID },
                                stockId = st.id,
                                stockName = st.name,
                                totalPriceNet = new Price() { amount = dat.costNet, currency = dat.currency },
                                totalPriceGross = new Price() { amount = dat.costGross, currency = dat.currency },
                                // A cost line has no items; an empty list keeps Items and Taxex readable.
                                orderDocumentItems = new List<DocumentItems>(),


                            };
                            retval.Add(x);
                            idgen = idgen + 1;
                        }
                    }
                }
            }
            return retval;
        }
    }

    /// <summary>
    /// One day's cost totals for a stock, as the report returns them. costNet, costGross and
    /// currency become the Document's net and gross totals.
    /// </summary>
    public class Dates
    {
        public decimal taxAmount { get; set; }
        public decimal costNet { get; set; }
        public DateTime date { get; set; }
        public decimal costGross { get; set; }
        public string currency { get; set; }
    }
}
