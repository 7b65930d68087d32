/*
 * Holds the data models for invoice tax totals, payments and the POS and stock REST APIs, along
 * with static fetchers that call those APIs. InvoiceTax builds one tax-rate row from a single item
 * and then accumulates further items through its add overloads. The fetchers call an Api token
 * method, check the resulting token, put it in the query string and store each deserialized list
 * in a static property, which later calls may read. GetReports needs the terminals cache loaded
 * first, and it then makes one details request per report using the same token.
 */
using RestSharp;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Diagnostics;

namespace bradaLin
{
    /// <summary>
    /// One tax-rate row. A constructor seeds it from an item and the add overloads fold in further
    /// items. After every add, priceTax is recomputed as brutto minus netto rather than summed.
    /// Netto and Brutto are set only by the GSITaxItem and GSTaxItem constructors, and no add
    /// method updates them.
    /// </summary>
    public class InvoiceTax
    {
        public int id { get; set; }
        
        public tax tax { get; set; }

        public Price priceNetto { get; set; }
        public Price priceBrutto { get; set; }
        public Price priceTax { get; set; }
         
        public decimal Netto { get; set; }
        public decimal Brutto { get; set; }

        /// <summary>
        /// This needs priceNetto, priceBrutto and priceTax to be non-null, so the row must have
        /// come from a constructor other than the parameterless one.
        /// </summary>
        public void add(DocumentItems di)
        {
            // Each line total is rounded to two decimals, away from zero, before it is added. For
            // example, a unit net of 1.115 times an amount of 3 gives 3.345, which adds 3.35.
            priceNetto.amount += Math.Round(di.priceNet.amount * (decimal)di.amount,2, MidpointRounding.AwayFromZero);
            priceBrutto.amount += Math.Round(di.priceGross.amount * (decimal)di.amount,2, MidpointRounding.AwayFromZero);
            priceTax.amount = priceBrutto.amount - priceNetto.amount;



        }

        /// <summary>
        /// These totals are already per line, so they are added as given, with no rounding.
        /// </summary>
        public void add(GSItem di)
        {
             
            priceNetto.amount += di.total_price_net_money.amount;
            priceBrutto.amount += di.total_price_gross_money.amount ;
            priceTax.amount = priceBrutto.amount - priceNetto.amount;



        }

        public void add(GSInvItem di)
        {
            // Uses the summed line prices, with no rounding, in the same way as the GSItem
            // overload.
            priceNetto.amount += di.price_sum_net.amount;
            priceBrutto.amount += di.price_sum_gross.amount;
            priceTax.amount = priceBrutto.amount - priceNetto.amount;
        }

        /// <summary>
        /// The prices are cloned because Price is a reference type, so later add calls change only
        /// this row's copies.
        /// </summary>
        public InvoiceTax(GSItem di)
        {
            this.id = di.id;
            this.tax = di.tax.Tax;

            this.priceNetto = di.total_price_net_money.Clone() as Price;
            this.priceBrutto = di.total_price_gross_money.Clone() as Price ;
             
            // Tax is derived rather than copied. For example, gross 123.00 minus net 100.00 gives
            // 23.00. Only amount is set on the new Price.
            this.priceTax = new Price() {  amount = priceBrutto.amount - priceNetto.amount  };

        }

        /// <summary>
        /// Unlike the GSItem constructor, the tax price is copied from the item here instead of
        /// being derived, and Netto and Brutto take a snapshot of the starting amounts.
        /// </summary>
        public InvoiceTax(GSITaxItem di)
        {
            this.id = di.id;
            this.tax = di.tax.Tax;

            this.priceNetto = di.price_net.Clone() as Price;
            this.priceBrutto = di.price_gross.Clone() as Price;
            this.priceTax = di.price_tax.Clone() as Price;
            this.Netto = priceNetto.amount;
            this.Brutto = priceBrutto.amount;
        }

        /// <summary>
        /// id is never assigned here, so it stays 0, and the tax is built from the item itself.
        /// </summary>
        public InvoiceTax(GSTaxItem di)
        {             
            this.tax =  new tax(di);

            this.priceNetto = di.price_net.Clone() as Price;
            this.priceBrutto = di.price_gross.Clone() as Price;
            this.priceTax = di.price_tax.Clone() as Price;
            this.Netto = priceNetto.amount;
            this.Brutto = priceBrutto.amount;
        }

        public InvoiceTax(GSInvItem di)
        {
            this.id = di.id;
            this.tax = di.tax.Tax;

            // The prices are cloned, as in the other constructors, so that later add calls leave
            // the item's Price objects unchanged.
            this.priceNetto = di.price_sum_net.Clone() as Price;
            this.priceBrutto = di.price_sum_gross.Clone() as Price;
             
            this.priceTax = new Price() { amount = priceBrutto.amount - priceNetto.amount };

        }

        /// <summary>
        /// Uses the same per-line rounding as add(DocumentItems), so a row seeded here and then
        /// extended by add is rounded consistently.
        /// </summary>
        public InvoiceTax(DocumentItems di)
        {
            id = di.id;            
            tax = di.tax;
            
            priceNetto = new Price() { amount = Math.Round(di.priceNet.amount * (decimal)di.amount, 2, MidpointRounding.AwayFromZero) };
            priceBrutto = new Price() { amount = Math.Round(di.priceGross.amount * (decimal)di.amount, 2, MidpointRounding.AwayFromZero) };
            priceTax = new Price() { amount = priceBrutto.amount - priceNetto.amount };

        }

        /// <summary>
        /// Maps a POS report tax line. The amounts are taken as they are, with no rounding and no
        /// derivation, so the tax price comes from the report even when it differs from gross minus
        /// net.
        /// </summary>
        public InvoiceTax(ReportTax rt)
        {
            id = 0;
            // amountName uses decimal.ToString() with the current culture, so the decimal
            // separator depends on the machine, for example "8.00" or "8,00".
            tax = new tax() { amount = rt.taxAmount, code = rt.code, amountName = rt.taxAmount.ToString() };

            priceNetto = new Price() { amount =  rt.netPrice };
            priceBrutto = new Price() { amount = rt.grossPrice  };
            priceTax = new Price() { amount = rt.taxPrice };

        }

        /// <summary>
        /// All prices are left null here, so they must be assigned before any add call, or that
        /// call throws.
        /// </summary>
        public InvoiceTax()
        {

        }
        
    }

    /// <summary>
    /// A container for the invoice totals and their per-rate rows. Nothing here computes or checks
    /// the sums.
    /// </summary>
    public class InvoiceSummary
    {

        public int id { get; set; }
        public Price priceSumNetto { get; set; }
        public Price priceSumBrutto { get; set; }
        public Price priceSumTax { get; set; }

        public List<InvoiceTax> invoiceTaxes { get; set; }

        
    }

    /// <summary>
    /// A payment built from one of three sources. Each constructor fills only some of the fields,
    /// so the rest keep their defaults: id 0, paid false, paymentDate DateTime.MinValue.
    /// </summary>
    public class InvoicePayment
    {
        public int id { get; set; }
        public string uniqueId { get; set; }
        public Price pricePaid { get; set; }
        public DateTime paymentDate { get; set; }
        public bool paid { get; set; }
        public string paymentType { get; set; }

        public InvoicePayment() { }

        public InvoicePayment(EndAmount em)
        {
            this.id = em.id;
            this.paymentType = em.type;
            // The Price reference is assigned and not cloned, so pricePaid and em.amountCalculated
            // are the same object. The declared amount is not used.
            this.pricePaid = em.amountCalculated;
        }

        public InvoicePayment(PaymentTag pt)
        {
            this.paymentDate = pt.paymentDate;
            this.paymentType = pt.paymentMethod;
            // A new Price is built here that carries only the amount.
            this.pricePaid = new Price() {   amount = pt.amount };

        }

        public InvoicePayment(InvoiceResPayment rp)
        {
            this.id = rp.id;
            this.paymentType = rp.name;
            this.pricePaid = rp.price;
            this.paymentDate = rp.paidAt;
            this.paid = rp.paid;
        }

        public bool IsTransfer
        {

            // Any payment type containing "TRANSFER", "BANK" or, as reservation payments name it,
            // "PRZELEW", in any case, counts as a transfer. A null paymentType throws.
            get { return paymentType.ToUpper().Contains("TRANSFER") || paymentType.ToUpper().Contains("BANK") || paymentType.ToUpper().Contains("PRZELEW"); }
        }

    }
 
    /// <summary>
    /// Matches a JSON body whose list sits under a "data" key.
    /// </summary>
    public class StockInfoPack
    {
        public List<StockInfo> data { get; set; } 
    }

    public class StockInfo
    {
        /// <summary>
        /// Fetches an organization's stock list and caches it in Stocks. The token is taken from
        /// Api.StockToken after GetStockToken(false) runs, and if there is no token the method
        /// returns null and leaves Stocks unchanged. If the body does not deserialize,
        /// response.Data is null and reading .data throws.
        /// </summary>
        public static List<StockInfo> GetStockStocks(int orgId)
        {             
            Api.GetStockToken(false);
            if (Api.StockToken != null && !string.IsNullOrEmpty(Api.StockToken.access_token))
            {
                RestClient client = new RestClient(Api.StockSerwer);
               
                string page = "api/v2/organization/" + orgId + "/stock";
                page += "?access_token=" + Api.StockToken.access_token;
                RestRequest request = new RestRequest(page, Method.GET);
                
                IRestResponse<StockInfoPack> response = client.Execute<StockInfoPack>(request);
                 
                Stocks = response.Data.data; 
                return Stocks;
            }
            else
                return null;
        }

        public static List<StockInfo> Stocks { get; set; }

        public int id { get; set; }
        public string name { get; set; }

        /// <summary>
        /// Returns the first organization with a matching id, or null when the list is null, is
        /// empty or has no match. First() throws when there is no match, and the empty catch turns
        /// that into null.
        /// </summary>
        public static OrgInfo GetOrgById(int id, List<OrgInfo> orgs)
        {
            if (orgs != null)
            {
                try
                {
                    return orgs.Where(o => o.id == id).First();
                }
                catch
                {

                }
            }
            return null;
        }
    }


    public class OrgInfoPack
    {
        public List<OrgInfo> data { get; set; }
    }

    public class OrgInfo
    {
        /// <summary>
        /// Fetches the POS organizations with the POS token and caches them in PosOrganizations. If
        /// there is no token it returns null and leaves the cache as it was.
        /// </summary>
        public static List<OrgInfo> GetPosOrganizations()
        {             
            Api.GetPOSToken(false);
            if (Api.POSToken != null && !string.IsNullOrEmpty(Api.POSToken.access_token))
            {
                RestClient client = new RestClient(Api.PosSerwer);
               
                string page = "api/v2/organization";
                page += "?access_token=" + Api.POSToken.access_token;
                RestRequest request = new RestRequest(page, Method.GET);
                
                IRestResponse<OrgInfoPack> response = client.Execute<OrgInfoPack>(request);
                PosOrganizations = response.Data.data;

                return PosOrganizations;
            }
            else
                return null;
        }

        /// <summary>
        /// Each of these is filled only by its fetcher: GeStockOrganizations sets
        /// StockOrganizations and GeStockNewOrganizations sets StockOrganizationsNew.
        /// </summary>
        public static List<OrgInfo> StockOrganizations { get; set; }
        public static List<OrgInfo> StockOrganizationsNew { get; set; }

        /// <summary>
        /// Lists the organizations visible to the stock token, from the "me" endpoint, and caches
        /// them in StockOrganizations.
        /// </summary>
        public static List<OrgInfo> GeStockOrganizations()
        {            
            Api.GetStockToken(false);
            if (Api.StockToken != null && !string.IsNullOrEmpty(Api.StockToken.access_token))
            {
                RestClient client = new RestClient(Api.StockSerwer);
               
                string page = "api/me/organization";
                page += "?access_token=" + Api.StockToken.access_token;
                RestRequest request = new RestRequest(page, Method.GET);
                
                IRestResponse<OrgInfoPack> response = client.Execute<OrgInfoPack>(request);
                
                StockOrganizations = response.Data.data;
                
                return StockOrganizations;
            }
            else
                return null;
        }



        public static List<OrgInfo> GeStockNewOrganizations()
        {
            Api.GetStockTokenNew(false);
            if (Api.StockTokenNew != null && !string.IsNullOrEmpty(Api.StockTokenNew.access_token))
            {
                RestClient client = new RestClient(Api.StockNewSerwer);
                string page = "api/me/organization";
                // This is the only request in this code that URL-encodes its token. The others
                // append it raw.
                page += "?access_token=" + RestSharp.Contrib.HttpUtility.UrlEncode(Api.StockTokenNew.access_token);
                RestRequest request = new RestRequest(page, Method.GET);
                
                IRestResponse<OrgInfoPack> response = client.Execute<OrgInfoPack>(request);
                
                StockOrganizationsNew = response.Data.data;
                
                return StockOrganizationsNew;
            }
            return null;
        }


        public static List<OrgInfo> PosOrganizations { get; set; }

        public int id { get; set; }
        public string name { get; set; }

        /// <summary>
        /// Read-only aliases for name and id.
        /// </summary>
        public string KOD { get { return name; } }
        public int ID { get { return id; } }

        public string uniqueId { get; set; }
        public int venueId { get; set; }
        /// <summary>
        /// fullAddress is the base URL that GetReports, getReportDetails and GetTerminals send
        /// their requests to, so it must be set for those calls.
        /// </summary>
        public serverParameters serverParameters { get; set; }

        /// <summary>
        /// Behaves the same as StockInfo.GetOrgById: it returns the first match, or null for a null
        /// list or when no id matches.
        /// </summary>
        public static OrgInfo GetOrgById(int id, List<OrgInfo> orgs)
        {
            if (orgs != null)
            {
                try
                {
                    return orgs.Where(o => o.id == id).First();
                }
                catch
                {

                }

            }
            return null;
        }
    }
    public class serverParameters
    {
        public string protocol { get; set; }
        public string address { get; set; }
        public string fullAddress { get; set; }
    }

    public class ReportsPacks
    {
        public List<PosReport> data { get; set; }
    }
    public class PosReport
    {
        public enum ReportType {
            Kasowy,
            Zmianowy,
            Kelnerski
        };


        /// <summary>
        /// Terminals are loaded first, because each report's terminal is then matched by uniqueId
        /// against the cached list to fill in FiscalUniqueNumber. The request sends groups twice,
        /// dates as invariant yyyy-MM-dd (day precision only) and one page of at most 900 reports.
        /// If no reports come back, the result is an empty list; without a token it is null.
        /// </summary>
        public static List<PosReport> GetReports(DateTime from, DateTime to, OrgInfo org)
        {
            Api.GetPOSToken(false);
            if (Api.POSToken != null && !string.IsNullOrEmpty(Api.POSToken.access_token))
            {


                terminals.GetTerminals(org);
                ReportsPacks response;
                string serwer = org.serverParameters.fullAddress;
                string page = "api/v2/organization/" + org.id + "/reportPOS";

                page += "?access_token=" + Api.POSToken.access_token;
                page += "&groups=ALL&groups=REPORT_TAX";
                page += "&fromDate=" + from.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "&toDate=" + to.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "&size=900";
                
                // The trace line logs the full request URL with the token replaced by "***".
                Trace.WriteLine(org.serverParameters.fullAddress + "/" + page.Replace(Api.POSToken.access_token, "***"), "GoPos");

                RestClient client = new RestClient(serwer);

                RestRequest request = new RestRequest(page, Method.GET);
                
                IRestResponse<ReportsPacks> responseInx = client.Execute<ReportsPacks>(request);
                response = responseInx.Data;
                List<PosReport> result = new List<PosReport>();
                if (response != null && response.data != null)
                {
                    // result is the same list object as response.data, so the FiscalUniqueNumber
                    // values set in the loop below show up in the returned reports.
                    result = response.data;

                    foreach (var data in response.data)
                    {
                        if (data.terminal != null)
                        {
                            // The report terminal's uniqueId is compared with each cached
                            // terminal's terminalUniqueId, not with its uniqueId.
                            // FiscalUniqueNumberCalc may also parse printer settings and store the
                            // number on the cached terminal.
                            var terminal = terminals.GetByTerminalId(data.terminal.uniqueId);
                            if (terminal != null)
                            {
                                data.terminal.FiscalUniqueNumber = terminal.FiscalUniqueNumberCalc; 
                            }
                        }
                    }
                }

                // Details are requested one report at a time. Three reports cost five requests in
                // all: one for terminals, one for the report list and three for details.
                if (response != null && response.data != null && response.data.Count > 0)
                {
                    foreach (var report in result)
                    {
                        report.details = getReportDetails(report, org.id, serwer);
                    }
                }
                return result;
            }
            return null;

        }

        /// <summary>
        /// No token is requested here. The method reads Api.POSToken directly, so it relies on a
        /// token that was already obtained, as GetReports does. When the body does not deserialize,
        /// it returns null.
        /// </summary>
        public static ReportDetails getReportDetails(PosReport report, int OrgId, string serwer)
        {
            string page = "api/v2/organization/" + OrgId + "/report/" + report.id + "/general";
            page += "?access_token=" + Api.POSToken.access_token;
            page += "&groups=REPORT_TAX";

            RestClient client = new RestClient(serwer);

            RestRequest request = new RestRequest(page, Method.GET);

            IRestResponse<ReportDetails> responseInx = client.Execute<ReportDetails>(request);

            ReportDetails r = responseInx.Data;

            return r;
        }

        public int amount { get; set; }
        public int id { get; set; }
        public string uniqueId { get; set; }
        public DateTime openDate { get; set; }
        public DateTime closeDate { get; set; }
        public terminal terminal { get; set; }
        public string reportStatus { get; set; }
        public string reportType { get; set; }
        public Price incomeAmount { get; set; }
        /// <summary>
        /// Nested reports and the tax and end-amount lists are filled only by deserialization.
        /// Nothing in this code populates them.
        /// </summary>
        public List<PosReport> reports { get; set; }
         
       public List<ReportTax> taxes { get; set; }
        public List<EndAmount> endAmounts { get; set; }
        public ReportDetails details { get; set; }
         
    }

    /// <summary>
    /// Used both as the JSON wrapper for the terminal endpoint, through data, and as a static cache
    /// of the last organization's terminals.
    /// </summary>
    public class terminals
    {
        public static List<terminal> PosTerminals;

        /// <summary>
        /// List.Find returns null when no terminal matches. The cache must have been loaded,
        /// because a null PosTerminals throws.
        /// </summary>
        public static terminal GetByTerminalId(string id)
        {
            return PosTerminals.Find(t => t.terminalUniqueId == id);
        }
        public static List<terminal> GetTerminals(OrgInfo org)
        {
            // The cache is cleared before the fetch, so a missing token leaves an empty list
            // instead of terminals from an earlier organization.
            PosTerminals = new List<terminal>();
            Api.GetPOSToken(false);
            if (Api.POSToken != null && !string.IsNullOrEmpty(Api.POSToken.access_token))
            {
                terminals response;
                string serwer = org.serverParameters.fullAddress;
                string page = "api/v2/organization/" + org.id + "/venueTerminal";

                // Only one page of up to 100 terminals is requested, and no further pages are
                // fetched.
                int size = 100;
                page += "?access_token=" + Api.POSToken.access_token + "&size=" + size;

                RestClient client = new RestClient(serwer);

                RestRequest request = new RestRequest(page, Method.GET);
                IRestResponse<terminals> responseInx = client.Execute<terminals>(request);

                response = responseInx.Data;
                PosTerminals = response.data;
                return response.data;
            }
            return null;

        }

        public List<terminal> data { get; set; }


    }
    public class terminal
    {
        public int id { get; set; }
        public string terminalUniqueId { get; set; }
        public string uniqueId { get; set; }
        public string name { get; set; }
        public List<settings> settings { get; set; }
        public string FiscalUniqueNumber { get; set; }

        /// <summary>
        /// The element shape of the JSON list stored in the setup of a settings entry named
        /// "PRINTERS".
        /// </summary>
        public class PrinterSetup
        {
            public int Id { get; set; }
            public string UniqueId { get; set; }
            public string Name { get; set; }
        }

        /// <summary>
        /// Returns the stored number if there is one. Otherwise it parses the first "PRINTERS"
        /// setting and takes the second comma-separated part of the first printer name that
        /// contains a comma. For example, a Name of "P,N1,x" splits into three parts and yields
        /// "N1". That value is stored, so later reads skip the parsing. When nothing matches it
        /// returns "" and does not store it, so the lookup runs again on the next read.
        /// </summary>
        public string FiscalUniqueNumberCalc {

            get
            {
                if (!String.IsNullOrEmpty(FiscalUniqueNumber))
                {
                    return FiscalUniqueNumber;
                }
                else
                {
                    settings pos = null;
                    // settings must be non-null here, or the foreach throws. Only the first entry
                    // named exactly "PRINTERS" is used.
                    foreach (settings s in this.settings)
                    {
                        if (s.name == "PRINTERS")
                        {
                            pos = s;
                            break;
                        }
                    }
                    if (pos != null)
                    {
                        List<PrinterSetup> info = Newtonsoft.Json.JsonConvert.DeserializeObject<List<PrinterSetup>>(pos.setup);

                        if (info != null)
                        {
                            foreach (PrinterSetup p in info)
                            {
                                // Each printer Name must be non-null for the Split to work. Names
                                // without a comma are skipped.
                                if (p.Name.Split(',').Length > 1)
                                {
                                    this.FiscalUniqueNumber = p.Name.Split(',')[1];
                                    return FiscalUniqueNumber;
                                }
                            }
                        }
                    }
                    return "";

                }

            }
        }

    }

    public class settings
    {
        public int id { get; set; }
        public string name { get; set; }
        public string setup { get; set; }
    }

    /// <summary>
    /// The body of a report's "general" endpoint, as returned by getReportDetails.
    /// </summary>
    public class ReportDetails
    {
        public int amount { get; set; }
        public Price paidAmount { get; set; }
        public Price incomeAmount { get; set; }
        public Price potentialIncomeAmount { get; set; }
        
        public int billsCount { get; set; }
        public Price stornoSaved { get; set; }
        public Price stornoSavedAmount { get; set; }
        public int stornoSavedCount { get; set; }


        public Price stornoNotSaved { get; set; }
        public Price stornoNotSavedAmount { get; set; }
        public int stornoNotSavedCount { get; set; }


        public Price startAmount { get; set; }
        public Price openBillsTotalAmount { get; set; }
        public Price discountAmount { get; set; }
        public Price totalAmount { get; set; }

        public Price allDiscountAmount { get; set; }
        public Price cashIncome { get; set; }

        public List<paymentMethod> paymentMethods { get; set; }
        public List<newPaymentType> newPaymentTypes { get; set; }
    }
    

    public class paymentMethod
    {
        public Price totalAmount { get; set; }
        public Price totalChange { get; set; }
        public Price totalTip { get; set; }
        public int numberBills { get; set; }
        public string currency { get; set; }
        public paymentDetailMethod paymentDetailMethod { get; set; }
    }

    public class paymentDetailMethod
    {
        public string paymentMethodUniqueId { get; set; }
        public bool printReceipt { get; set; }
        public string name { get; set; }
        public string paymentOutflowType { get; set; }
        public string paymentReceiptType { get; set; }

    }

    /// <summary>
    /// A per-type closing amount of a report. InvoicePayment(EndAmount) uses its id, type and
    /// amountCalculated.
    /// </summary>
    public class EndAmount
    {
        public int id { get; set; }
        public string type { get; set; }
        public Price amountDeclared { get; set; }
        public Price amountCalculated { get; set; }

        
    }

    public class newPaymentType
    {
        public string currency { get; set; }
        public string type { get; set; }
        public Price startAmount { get; set; }
        public Price payInAmount { get; set; }
        public Price payOutAmount { get; set; }
        public Price declaredAmount { get; set; }
        public Price incomeAmount { get; set; }
        public Price totalAmount { get; set; }
        public Price amountDiff { get; set; }
    }

    /// <summary>
    /// One tax line of a report. InvoiceTax(ReportTax) maps it to a tax-rate row, using taxAmount
    /// as both the tax amount and its display name.
    /// </summary>
    public class ReportTax
    {
        public string name { get; set; }
        public string code { get; set; }
        public decimal taxAmount { get; set; }
        public string currency { get; set; }
        public decimal netPrice { get; set; }
        public decimal grossPrice { get; set; }
        public decimal taxPrice { get; set; }
    }

    public class TokenInfo
    {
        public string access_token { get; set; }
        public string refresh_token { get; set; }
        public int expires_in { get; set; }
        public DateTime ExpireOn { get; set; }
        /// <summary>
        /// Must be called after expires_in is set, since it is computed from that value and the
        /// local clock at the moment of the call.
        /// </summary>
        public void updateExpire()
        {
            // The expiry is moved 120 seconds earlier. For example, expires_in 3600 gives ExpireOn
            // at now plus 3480 seconds. A value under 120 puts ExpireOn in the past.
            this.ExpireOn = System.DateTime.Now.AddSeconds(this.expires_in - 120);  
        }
    }
}
