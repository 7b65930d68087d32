/*
 * Pulls stock documents, purchase orders, invoices and reservation invoices from several REST
 * services through RestSharp, and holds the classes their JSON responses are read into. Each
 * static fetch method first obtains a token or key from Api, then builds one query string with an
 * encoded date window. It requests page 0, 1, 2 and so on, adding each page to a list until a stop
 * condition is met. The other classes mirror the response fields. Properties such as
 * CommonDocument, InvoiceItem, Customer and Tax convert a record into the program's shared types,
 * building a new object on every read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using RestSharp;
using RestSharp.Contrib;
using Newtonsoft.Json;

namespace bradaLin
{
    /// <summary>
    /// Invoice record from the newer stock service, filled by the JSON deserializer from the data
    /// array of a StockInvoicePack page.
    /// </summary>
    public class StockInvoice
    {
        /// <summary>
        /// Each read builds a fresh CommonDocument from this invoice, so changes made to a value
        /// read earlier are not seen by later reads.
        /// </summary>
        public CommonDocument CommonDocument
        {
            get
            {
                return new CommonDocument(this);
            }

        }

        /// <summary>
        /// Returns every invoice whose issue date falls in the window, across all pages. If no
        /// usable access token is available afterwards, it returns an empty list without sending
        /// any request.
        /// </summary>
        public static List<StockInvoice> GetDocuments(DateTime from, DateTime to, OrgInfo org)
        {
            List<StockInvoice> docs = new List<StockInvoice>();

            // The token must be requested before Api.StockTokenNew is read; the false argument is
            // passed through as it stands.
            Api.GetStockTokenNew(false);
            if (Api.StockTokenNew != null && !String.IsNullOrEmpty(Api.StockTokenNew.access_token))
            {
                string resource = "api/" + org.id + "/invoices";
                // The loop compares each page's length against this value, but the value is not
                // sent as a query parameter.
                int size = 500;
                // The token is URL-encoded here, so the Trace call in GSDocument.GetDocuments
                // masks the encoded form rather than the raw one.
                resource += "?access_token=" + HttpUtility.UrlEncode(Api.StockTokenNew.access_token);

                // Sends the range as a single encoded "dd.MM.yyyy - dd.MM.yyyy" value with the
                // invariant culture. The upper bound is the day after to, so a window ending on
                // day N is sent as ending on day N+1.
                resource += "&issue_date_range=" + HttpUtility.UrlEncode(from.ToString("dd.MM.yyyy", System.Globalization.CultureInfo.InvariantCulture) + " - " + to.AddDays(1).ToString("dd.MM.yyyy", System.Globalization.CultureInfo.InvariantCulture));
                // Asks the service to embed related objects, such as items, payments and summary
                // taxes, so that no follow-up requests are needed per invoice.
                resource += "&include=payments,items,stock,tags,contact,items.products,custom_fields,channel,receives,receives.items,payments,items,summary,summary.tax";

                RestClient client = new RestClient(Api.StockNewSerwer);

                int pageNr = 0;
                while (true)
                {
                    // Only the page number changes between requests; the rest of the query is
                    // built once above the loop.
                    RestRequest request = new RestRequest(resource + "&page=" + pageNr, Method.GET);

                    IRestResponse<StockInvoicePack> response = client.Execute<StockInvoicePack>(request);

                    List<StockInvoice> newDocs = response.Data.data;

                    if (newDocs != null)
                    {
                        docs.AddRange(newDocs);
                        // Stops on a short page: with 1200 invoices, pages 0 and 1 return 500 each
                        // and page 2 returns 200, ending after three requests. With exactly 1000,
                        // page 2 comes back empty and ends the loop.
                        if (newDocs.Count < size || newDocs.Count == 0)
                            break;
                    }
                    else
                        break;
                    pageNr++;
                } //while (true)


                return docs;
            }
            else
                return docs;
        }
        public int id { get; set; }
        public string recipient_id { get; set; }
        public string status { get; set; }
        public string calculation_type { get; set; }
        public GStockNumber document_number { get; set; }
        public string place_of_issue { get; set; }
        public string issuer_person_name { get; set; }
        public string notes { get; set; }
        public GsInvCustomer recipient { get; set; }
        public GsInvCustomer issuer { get; set; }
        public gsinvoiceDates dates { get; set; }
        public GSStock stock { get; set; }
        public int stock_id { get; set; }
        public string uid { get; set; }
        public string reference_number { get; set; }
        public string currency { get; set; }
        public string comment { get; set; }
        private List<String> tags { get; set; }        
        public bool tax_gross { get; set; }
        public List<bradaLin.GSInvItem> items { get; set; }
        public List<CustomField> custom_fields { get; set; }

        /// <summary>
        /// Copies the sale, issue and pay dates from the nested dates object into an invoiceDates.
        /// deliverDate keeps its default value. The nested dates object must be set before this is
        /// read.
        /// </summary>
        public invoiceDates InvoiceDates 
        {
            get {
                invoiceDates dates = new invoiceDates();
                dates.dateSale = this.dates.sale_date;
                dates.dateIssue = this.dates.issue_date;
                dates.datePay = this.dates.pay_date;

                return dates;
            }
        }
        public bradaLin.StockInvoiceSummary summary { get; set; }

    }
    /// <summary>
    /// Page envelope for purchase orders. errors is read as a plain string, and the fetch loop uses
    /// only data.
    /// </summary>
    public class GSResponse
    {
        public string errors { get; set; }
        public List<bradaLin.GSDocument> data { get; set; }
    }

    public class GSStock
    {
        public int id { get; set; }
        public string name { get; set; }
    }

    public class GSAdress
    {
        public string street { get; set; }
        public string build_nr { get; set; }
        public string flat_nr { get; set; }
        public string zip_code { get; set; }
        public string city { get; set; }
    }

    public class GSContact
    {
        public int id { get; set; }
        public string name { get; set; }
        public bradaLin.GSAdress address { get; set; }
        public string contact_details { get; set; }
        public string tax_id_no { get; set; }
        public string custom_fields { get; set; }
        public Customer Customer
        {
            get
            {
                return new Customer(this);
            }
        }
    }

    public class GSTax
    {
        public int id { get; set; }
        public string name { get; set; }
        public string code { get; set; }
        public decimal amount { get; set; }

        public tax Tax
        {
            get
            {
                return new tax(this);
            }
        }
    }

    public class GSTaxItem
    {
        public decimal tax { get; set; }
        public Price price_net { get; set; }
        public Price price_gross { get; set; }
        public Price price_tax { get; set; }
    }

    /// <summary>
    /// Purchase-order line. Clone is shallow, so a copy shares its Price and GSTax objects with the
    /// source; replacing one of those on the copy is safe, but editing inside it affects both.
    /// </summary>
    public class GSItem:ICloneable
    {
        public int id { get; set; }
        public int product_id { get; set; }
        public decimal volume { get; set; }
        public decimal quantity { get; set; }
        public decimal quantity_received { get; set; }
        public Price price_net_money { get; set; }
        public Price price_gross_money { get; set; }
        public Price total_price_net_money { get; set; }
        public Price total_price_gross_money { get; set; }
        public int tax_id { get; set; }
        public decimal tax_amount { get; set; }
        public GSTax tax { get; set; }
        public string comment { get; set; }
        public string external_product_name { get; set; }
        public int external_product_id { get; set; }
        /// <summary>
        /// Converts to the shared line type on each read. The InvoiceItem(GSItem) constructor reads
        /// tax.Tax, so tax must be set.
        /// </summary>
        public InvoiceItem InvoiceItem
        {
            get
            {
                return new InvoiceItem(this);
            }
        }

        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
    public class CustomField
    {
        public string slug { get; set; }
        public string value { get; set; }
    }

    /// <summary>
    /// Purchase-order record from the newer stock service, with a contact, items, per-rate tax
    /// totals and custom fields.
    /// </summary>
    public class GSDocument
    {
        public CommonDocument CommonDocument
        {
            get
            {
                return new CommonDocument(this);
            }

        }

        /// <summary>
        /// Returns all purchase orders in the window, or an empty list when no usable token is
        /// available. Unlike the invoice fetch, it stops only on a page that is null or empty, so
        /// the last request always returns nothing.
        /// </summary>
        public static List<GSDocument> GetDocuments(DateTime from, DateTime to, OrgInfo org)
        {
            List<GSDocument> docs = new List<GSDocument>();

            Api.GetStockTokenNew(false);
            if (Api.StockTokenNew != null && !String.IsNullOrEmpty(Api.StockTokenNew.access_token))
            {
                string resource = "api/" + org.id + "/purchase_orders";
                resource += "?access_token=" + HttpUtility.UrlEncode(Api.StockTokenNew.access_token);

                // The range here includes hours and minutes ("dd.MM.yyyy HH:mm"). The upper bound
                // is to plus one day at the same time of day.
                resource += "&date_range=" + HttpUtility.UrlEncode(from.ToString("dd.MM.yyyy HH:mm", System.Globalization.CultureInfo.InvariantCulture) + " - " + to.AddDays(1).ToString("dd.MM.yyyy HH:mm", System.Globalization.CultureInfo.InvariantCulture));
                resource += "&include=items,stock,tags,contact,items.products,custom_fields,channel,receives,receives.items";

                RestClient client = new RestClient(Api.StockNewSerwer);

                int pageNr = 0;
                while (true)
                {
                    RestRequest request = new RestRequest(resource + "&page=" + pageNr, Method.GET);

                    IRestResponse<GSResponse> response = client.Execute<GSResponse>(request);

                    // Logs the request URL with the encoded token swapped for "***". It writes the
                    // URL without the page number, once per page.
                    Trace.WriteLine(Api.StockNewSerwer + "/" + resource.Replace(HttpUtility.UrlEncode(Api.StockTokenNew.access_token), "***"), "GoStock");

                    List<GSDocument> newDocs = response.Data.data;
                    if (newDocs != null)
                    {
                        docs.AddRange(newDocs);
                        if (newDocs.Count == 0)
                            break;
                    }
                    else
                        break;

                    pageNr++;
                } //while (true)


                return docs;
            }
            else
                return docs;
        }
        public int id { get; set; }
        public GSStock stock { get; set; }
        public int stock_id { get; set; }
        public string uid { get; set; }
        public string reference_number { get; set; }
        public string status { get; set; }
        public string currency { get; set; }
        public string comment { get; set; }
        private List<String> tags { get; set; }
        public bool tax_gross { get; set; }
        public string document_number { get; set; }
        public DateTime purchased_at { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public Price total_price_net_money { get; set; }
        public Price total_price_gross_money { get; set; }

        public Price total_tax_price_money { get; set; }
        public int contact_id { get; set; }
        public GSContact contact { get; set; }
        public string channel_id { get; set; }
        public List<GSItem> items { get; set; }
        public List<GSTaxItem> tax_items { get; set; }
        public List<CustomField> custom_fields { get; set; }

        /// <summary>
        /// Both sale and issue come from purchased_at, and pay starts as created_at. Custom fields
        /// with slug "datadostawy" set deliverDate, and those with slug "datapatnoci" replace
        /// datePay. If a slug repeats, the later field wins.
        /// </summary>
        public invoiceDates InvoiceDates
        {
            get
            {
                invoiceDates dates = new invoiceDates();
                dates.dateSale = this.purchased_at;
                dates.dateIssue = this.purchased_at;
                dates.datePay = this.created_at;
                // custom_fields must be non-null here. A matching value that DateTime.Parse cannot
                // read with the invariant culture raises FormatException out of this getter.
                foreach (var field in this.custom_fields)
                {
                    if (field.slug == "datadostawy")
                        dates.deliverDate = DateTime.Parse(field.value, System.Globalization.CultureInfo.InvariantCulture);
                    else if (field.slug == "datapatnoci")
                        dates.datePay = DateTime.Parse(field.value, System.Globalization.CultureInfo.InvariantCulture);
                }

                return dates;
            }
        }

    }

    public class Tag
    {
        public string name { get; set; }
    }
    /// <summary>
    /// Money value as the services send it. Its members are a decimal and strings, so the shallow
    /// Clone gives an independent copy.
    /// </summary>
    public class Price:ICloneable
    {
        public decimal amount { get; set; }
        public string currency { get; set; }
        public string amountString { get; set; }

        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }

    /// <summary>
    /// Shared tax rate type. The constructors map the three tax shapes the services return into it,
    /// and each fills the fields differently.
    /// </summary>
    public class tax
    {
        public int taxId { get; set; }
        public decimal amount { get; set; }
        public string uniqueId { get; set; }
        public string name { get; set; }
        public string code { get; set; }
        public string amountName { get; set; }
        public tax()
        { }
        /// <summary>
        /// Uses the rate for both code and name. decimal.ToString() follows the current culture, so
        /// 23 may read "23" or show a comma or point for fractions, depending on the host.
        /// </summary>
        public tax(GSITax gsiTax)
        {
            this.taxId = gsiTax.id;
            this.amount = gsiTax.amount;
            this.code = gsiTax.amount.ToString();
            this.name = gsiTax.amount.ToString();

        }
        public tax(GSTax gtax)
        {
            this.taxId = gtax.id;
            this.amount = gtax.amount;
            this.code = gtax.code;
            this.name = gtax.name;
        }
        /// <summary>
        /// Per-rate total carries only the rate, so the id is derived from it by rounding.
        /// Math.Round uses banker's rounding: 8.0 gives 8, 22.5 gives 22 and 23.5 gives 24.
        /// </summary>
        public tax(GSTaxItem ti)
        {
            try
            {
                // Casting a decimal outside int range throws OverflowException. The empty catch
                // then leaves taxId at 0 while amount, code and name are still set.
                this.taxId = (int)Math.Round(ti.tax, 0);
            }
            catch
            { }
            this.amount = ti.tax;
            this.code = ti.tax.ToString();
            this.name = ti.tax.ToString();
        }
    }

    /// <summary>
    /// Stock document (receipt, adjustment, transfer or sales report) from the older stock service,
    /// using the v2 organization API.
    /// </summary>
    public class Document
    {
        /// <summary>
        /// Returns all documents of the given type in the window, or an empty list without a token.
        /// The type chooses the path. PZ, RW and MM append a sub-path to /order, RozchódSprzedaży
        /// switches to the report endpoint, and any other type queries /order itself.
        /// </summary>
        public static List<Document> GetDocuments(CommonDocument.DocType type, DateTime from, DateTime to, OrgInfo org)
        {
            List<Document> docs = new List<Document>();

            Api.GetStockToken(false);
            if (Api.StockToken != null && !String.IsNullOrEmpty(Api.StockToken.access_token))
            {
                string resource = "api/v2/organization/" + org.id + "/order";
                if (type == CommonDocument.DocType.PZ)
                    resource += "/purchase";
                else if (type == CommonDocument.DocType.RW)
                    resource += "/adjustment";
                else if (type == CommonDocument.DocType.MM)
                    resource += "/transfer";
                else if (type == CommonDocument.DocType.RozchódSprzedaży)
                    resource = "api/v2/organization/" + org.id + "/report/order";

                int size = 500;
                // Sends the page size so the server caps pages at 500, matching the short-page
                // test in the loop. Unlike the newer service, the token is appended without URL
                // encoding.
                resource += "?access_token=" + Api.StockToken.access_token + "&size=" + size + "&groups=ALL";
                resource += "&fromDate=" + from.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture) + "&toDate=" + to.AddDays(1).ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                // Only the sales report is narrowed with this stock parameter. Its value is sent
                // as it stands.
                if (type == CommonDocument.DocType.RozchódSprzedaży)
                    resource += "&stock=16";

                RestClient client = new RestClient(Api.StockSerwer);

                int pageNr = 0;
                while (true)
                {
                    RestRequest request = new RestRequest(resource + "&page=" + pageNr, Method.GET);

                    // The response body is read as a bare JSON array of documents, with no page
                    // envelope.
                    IRestResponse<List<Document>> response = client.Execute<List<Document>>(request);

                    List<Document> newDocs = response.Data;
                    docs.AddRange(newDocs);
                    // Same short-page rule as StockInvoice: 500 and 500 and then 120 gives three
                    // requests and 1120 documents.
                    if (newDocs.Count < size || newDocs.Count == 0)
                        break;

                    pageNr++;
                } //while (true)

                // Loads the organization's warehouse list into StockInfo.Stocks. It runs once
                // after paging so each document's ids can be resolved to names below.
                bradaLin.StockInfo.GetStockStocks(org.id);
                foreach (var doc in docs)
                {
                    // An id of 0 means no warehouse is set, and no lookup is made.
                    if (doc.stockId != 0)
                    {
                        try
                        {
                            // First throws when no warehouse has this id. The empty catch leaves
                            // stockName unchanged, so documents that point at an unknown warehouse
                            // still come back.
                            doc.stockName = StockInfo.Stocks.Where(x => x.id == doc.stockId).First().name;
                        }
                        catch
                        {
                        }
                    }
                    if (doc.stockFromId != 0)
                    {
                        try
                        {
                            doc.stockFromName = StockInfo.Stocks.Where(x => x.id == doc.stockFromId).First().name;
                        }
                        catch
                        {
                        }
                    }
                }

                return docs;
            }
            else
                return docs;
        }

        public int id { get; set; }
        public string uniqueId { get; set; }
        public string status { get; set; }
        public string comment { get; set; }
        public string externalDocumentNumber { get; set; }
        public documentNumber documentNumber { get; set; }
        public DateTime dateCreate { get; set; }
        public DateTime dateDocument { get; set; }
        public DateTime lastEditDate { get; set; }
        public DateTime closeDate { get; set; }
        public bradaLin.Price totalPriceNet { get; set; }
        public bradaLin.Price totalPriceGross { get; set; }

        public string type { get; set; }
        public bool taxGross { get; set; }

        /// <summary>
        /// Sale and pay dates both take dateDocument, while issue takes closeDate. deliverDate
        /// stays at its default.
        /// </summary>
        public invoiceDates InvoiceDates
        {
            get
            {
                invoiceDates dates = new invoiceDates();
                dates.dateSale = this.dateDocument;
                dates.dateIssue = this.closeDate;
                dates.datePay = this.dateDocument;

                return dates;
            }
        }

        public List<DocumentItems> orderDocumentItems { get; set; }
        public contact contact { get; set; }
        public int stockId { get; set; }
        public string stockName { get; set; }
        public int stockFromId { get; set; }
        public string stockFromName { get; set; }

        public CommonDocument CommonDocument
        {
            get
            {
                return new CommonDocument(this);
            }

        }
        public List<Tag> tags { get; set; }
    }
    public class product
    {
        public int id { get; set; }
        public string name { get; set; }
        public string uniqueId { get; set; }
    }
    /// <summary>
    /// Line of an older-service stock document. amount and volume are doubles here, while other
    /// line types use decimal.
    /// </summary>
    public class DocumentItems
    {
        public int id { get; set; }
        public product product { get; set; }
        public double amount { get; set; }
        public double volume { get; set; }
        public Price priceNet { get; set; }
        public Price priceGross { get; set; }

        public tax tax { get; set; }

        public InvoiceItem InvoiceItem
        {
            get
            {
                return new InvoiceItem(this);
            }
        }
    }

    public class address
    {
        public string street { get; set; }
        public string buildNr { get; set; }
        public string flatNr { get; set; }
        public string zipCode { get; set; }
        public string city { get; set; }
        /// <summary>
        /// A null source leaves every field null rather than throwing.
        /// </summary>
        public address(GSAdress gsadres)
        {
            if (gsadres != null)
            {
                this.street = gsadres.street;
                this.buildNr = gsadres.build_nr;
                this.flatNr = gsadres.flat_nr;
                this.zipCode = gsadres.zip_code;
                this.city = gsadres.city;
            }
        }
        /// <summary>
        /// The reservation address has no building or flat number, and its state is not copied, so
        /// those fields stay null.
        /// </summary>
        public address(InvoiceResAdress resadres)
        {
            if (resadres != null)
            {
                this.street = resadres.street;
                this.zipCode = resadres.zip;
                this.city = resadres.city;
            }
        }
        public address()
        { }
    }

    public class contactDetails
    {
        public string phoneNumber { get; set; }
        public string email { get; set; }
        public string others { get; set; }
    }

    public class documentNumber
    {
        public string typeName { get; set; }
        public string type { get; set; }
        public int number { get; set; }
        public int month { get; set; }
        public int year { get; set; }
        public string fullNumber { get; set; }
        public string prefix { get; set; }
        public string suffix { get; set; }
    }
    /// <summary>
    /// Page envelope for reservation invoices. The loop uses only data and never reads total.
    /// </summary>
    public class InvoiceResInfoPack
    {
        public List<bradaLin.InvoiceReservation> data { get; set; }
        public decimal total { get; set; }
    }

    /// <summary>
    /// Invoice from the reservation service, authorized by an API key rather than an OAuth-style
    /// token.
    /// </summary>
    public class InvoiceReservation
    {
        /// <summary>
        /// Returns all reservation invoices issued in the window. type is not used to pick the
        /// endpoint. There is no token step: the key from Api.ReservationApiKey is appended as it
        /// is, and the server comes from Api.ReservationSerwer.
        /// </summary>
        public static List<InvoiceReservation> GetInvoices(CommonDocument.DocType type, DateTime from, DateTime to)
        {
            string serwer = "https://s1demo.gopos.pl";
            serwer = Api.ReservationSerwer;
            string resource = "api/";
            resource += "invoices";

            resource += "?apikey=" + Api.ReservationApiKey;

            // The upper bound is the day after to, in yyyy-MM-dd with the invariant culture.
            resource += "&issueDateFrom=" + from.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture) + "&issueDateTo=" + to.AddDays(1).ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
            resource += "&groups=INVOICE_DEFAULT,INVOICE_PARTNER,INVOICE_ITEMS,INVOICE_PAYMENTS";

            RestClient client = new RestClient(serwer);

            int page = 0;

            // string.Replace throws ArgumentException for an empty search value, so the key is
            // masked only when it is non-empty. The URL is logged once, before paging starts.
            Trace.WriteLine(serwer + "/" + (String.IsNullOrEmpty(Api.ReservationApiKey) ? resource : resource.Replace(Api.ReservationApiKey, "***")), "InvoiceReservation");

            List<InvoiceReservation> docsRes = new List<InvoiceReservation>();

            while (true)
            {
                RestRequest request = new RestRequest(resource + "&page=" + page, Method.GET);

                IRestResponse<InvoiceResInfoPack> response = client.Execute<InvoiceResInfoPack>(request);

                InvoiceResInfoPack invPack = response.Data;
                List<InvoiceReservation> docs = invPack.data;
                // A null or empty page ends the loop, so a complete fetch always makes one final
                // request that returns nothing.
                if (docs != null && docs.Count > 0)
                {
                    foreach (var doc in docs)
                    {
                        if (doc.fullNumber.Contains("KS") || doc.fullNumber.ToLower().Contains("voucher"))
                        { }
                    }
                    docsRes.AddRange(docs);
                }
                else
                    break;

                page++;
            }

            return docsRes;
        }

        public int id { get; set; }
        public string fullNumber { get; set; }
        public string recipientTaxIdNoValue { get; set; }
        public DateTime updatedAt { get; set; }
        public DateTime saleDate { get; set; }
        public DateTime issueDate { get; set; }
        public string placeOfIssue { get; set; }

        public string uniqueId { get; set; }
        public documentNumber number { get; set; }

        public bradaLin.Price totalPriceGross { get; set; }
        public bradaLin.Price paidPrice { get; set; }

        public List<InvoiceResItem> items { get; set; }
        public List<InvoiceResPayment> payments { get; set; }

        public bool taxGross { get; set; }

        public String issuerName { get; set; }
        public InvoiceResAdress issuerAddress { get; set; }

        //Contact
        public String recipientName { get; set; }
        public String recipientEmail { get; set; }
        public InvoiceResAdress recipientAddress { get; set; }

        //Partner
        public PartnerInfo partner { get; set; }



        public CommonDocument CommonDocument
        {
            get
            {
                return new CommonDocument(this);
            }

        }
    }

    /// <summary>
    /// Partner reference on a reservation invoice, holding just an id and a name.
    /// </summary>
    public class PartnerInfo
    {
        public int id { get; set; }
        public string name { get; set; }
    }

    public class InvoiceResItem
    {
        public int id { get; set; }
        public decimal quantity { get; set; }
        public string name { get; set; }
        public Price price { get; set; }
        public InvoiceResTax tax { get; set; }
    }

    public class InvoiceResTax
    {
        public string name { get; set; }
        public decimal amount { get; set; }
    }

    public class InvoiceResPayment
    {
        public int id { get; set; }
        public string name { get; set; }
        public Price price { get; set; }
        public DateTime paidAt { get; set; }
        public bool paid { get; set; }

        /// <summary>
        /// True when the payment name contains "PRZELEW" in any letter case, because the name is
        /// upper-cased first. name must be non-null.
        /// </summary>
        public bool IsTransfer
        {
            get
            {
                return this.name.ToUpper().Contains("PRZELEW");
            }
        }
        
    }

    public class InvoiceResAdress
    {
        public string street { get; set; }
        public string city { get; set; }
        public string state { get; set; }
        public string zip { get; set; }
    }

    /// <summary>
    /// Page envelope for POS invoices. As with the reservation pack, total is not read by the loop.
    /// </summary>
    public class InvoiceInfoPack
    {
        public List<bradaLin.Invoice> data { get; set; }
        public decimal total { get; set; }
    }

    /// <summary>
    /// Sales invoice from the POS service, with the v2 accounting endpoints chosen per
    /// organization.
    /// </summary>
    public class Invoice
    {
        /// <summary>
        /// Returns all invoices of the chosen kind in the window. Unlike the other fetch methods,
        /// it returns null rather than an empty list when no usable POS token exists, so callers
        /// must check for null. The server address comes from org.serverParameters.
        /// </summary>
        public static List<Invoice> GetInvoices(CommonDocument.DocType type, DateTime from, DateTime to, OrgInfo org)
        {
            Api.GetPOSToken(false);

            if (Api.POSToken != null && !String.IsNullOrEmpty(Api.POSToken.access_token))
            {
                InvoiceInfoPack invPack;

                string serwer = "https://s1demo.gopos.pl";
                serwer = org.serverParameters.fullAddress;



                string resource = "api/v2/organization/" + org.id + "/accounting/";
                // Faktury, Zaliczkowe and Korekty each select an endpoint. Any other type leaves
                // the path ending in "accounting/".
                if (type == CommonDocument.DocType.Faktury)
                    resource += "invoice";
                else if (type == CommonDocument.DocType.Zaliczkowe)
                    resource += "invoiceAdvance";
                else if (type == bradaLin.CommonDocument.DocType.Korekty)
                    resource += "invoiceCorrection";


                // Pages hold 50 records here, against 500 on the stock services. The loop ends
                // only on an empty or null page, so 120 invoices take four requests: 50, 50, 20
                // and then 0.
                int size = 50;
                resource += "?access_token=" + Api.POSToken.access_token + "&groups=ALL";
                // Dates go out as yyyy-MM-dd with the invariant culture, as in the service's other
                // requests, so the host locale cannot change them.
                resource += "&fromDate=" + from.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture) + "&toDate=" + to.AddDays(1).ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                RestClient client = new RestClient(serwer);
                int page = 0;
                resource += "&size=" + size;
                List<bradaLin.Invoice> invoices = new List<Invoice>();


                // Logs the query once, with the raw token replaced by "***".
                Trace.WriteLine(serwer + "/" + resource.Replace(Api.POSToken.access_token, "***"), "GoPos");

                while (true)
                {
                    RestRequest request = new RestRequest(resource + "&page=" + page, Method.GET);
                    // Forces the content type to JSON before deserialization, so RestSharp uses
                    // its JSON deserializer whatever header the server sends.
                    request.OnBeforeDeserialization = resp =>
                    {
                        resp.ContentType = "application/json";
                    };

                    IRestResponse<InvoiceInfoPack> response = client.Execute<InvoiceInfoPack>(request);

                    invPack = response.Data;
                    if (invPack.data != null)
                    {
                        if (invPack.data.Count > 0)
                        {
                            invoices.AddRange(invPack.data);

                        }
                        else
                            break;
                    }
                    else
                        break;

                    page++;
                }
                return invoices;
            }
            else
                return null;
        }

        public int id { get; set; }
        public string uniqueId { get; set; }
        public string invoiceType { get; set; }
        public documentNumber documentNumber { get; set; }
        public string invoicePlace { get; set; }
        public string issuerName { get; set; }
        public InvCustomer invoiceRecipient { get; set; }
        public invoiceDates invoiceDates { get; set; }

        public InvoiceSummary invoiceSummary { get; set; }
        public List<InvoiceItem> invoiceItems { get; set; }
        public List<InvoicePayment> invoicePayments { get; set; }
        public bool fromAdvance { get; set; }
        public string documentType { get; set; }
        public string billsNumbers { get; set; }

        public CommonDocument CommonDocument
        {
            get
            {
                return new CommonDocument(this);
            }
        }
    }

    /// <summary>
    /// Carries the same data fields as Invoice, but has no fetch method and no CommonDocument
    /// conversion.
    /// </summary>
    public class Invoice2
    {
        public int id { get; set; }
        public string uniqueId { get; set; }
        public string invoiceType { get; set; }
        public documentNumber documentNumber { get; set; }
        public string invoicePlace { get; set; }
        public string issuerName { get; set; }
        public InvCustomer invoiceRecipient { get; set; }
        public invoiceDates invoiceDates { get; set; }

        public InvoiceSummary invoiceSummary { get; set; }
        public List<InvoiceItem> invoiceItems { get; set; }
        public List<InvoicePayment> invoicePayments { get; set; }
        public bool fromAdvance { get; set; }
        public string documentType { get; set; }
        public string billsNumbers { get; set; }
    }
    /// <summary>
    /// Date set shared by every document type. Each InvoiceDates property decides which source
    /// field fills which date, and a field not set keeps DateTime's default value.
    /// </summary>
    public class invoiceDates
    {
        public DateTime dateIssue { get; set; }
        public DateTime dateSale { get; set; }
        public DateTime datePay { get; set; }
        public DateTime deliverDate { get; set; }
    }

    /// <summary>
    /// Shared invoice line. Each constructor fills a different subset of fields. Only the
    /// reservation one sets price rather than priceSum, and none sets gtu.
    /// </summary>
    public class InvoiceItem
    {
        public int id { get; set; }
        public string name { get; set; }
        public string pkwiu { get; set; }
        public bradaLin.Price price { get; set; }
        public bradaLin.Price priceSum { get; set; }
        public tax tax { get; set; }
        public string gtu { get; set; }

        public InvoiceItem()
        { }
        /// <summary>
        /// A missing product gives a null name. The tax object is shared with the source line, not
        /// copied, and priceNet is stored as priceSum.
        /// </summary>
        public InvoiceItem(DocumentItems di)
        {
            this.id = di.id;
            this.name = di.product != null ? di.product.name : null;
            this.tax = di.tax;
            this.priceSum = di.priceNet;
        }
        public InvoiceItem(GSItem gsitem)
        {
            this.id = gsitem.id;
            this.name = gsitem.external_product_name;
            this.priceSum = gsitem.total_price_net_money;
            // Uses the external product name and the net line total. tax must be non-null, or
            // reading .Tax throws.
            this.tax = gsitem.tax.Tax;
        }
        public InvoiceItem(InvoiceResItem resitem)
        {
            this.id = resitem.id;
            this.name = resitem.name;
            this.price = resitem.price;
            // Builds a new tax from the rate and name only, so taxId, code and uniqueId stay
            // unset. resitem.tax must be non-null.
            this.tax = new tax() { amount = resitem.tax.amount, name = resitem.tax.name };
        }
        public InvoiceItem(GSInvItem invitem)
        {
            this.id = invitem.id;
            this.name = invitem.name;
            this.pkwiu = invitem.pkwiu;
            // Takes the net sum as priceSum and converts the tax through its Tax property, which
            // must be available on a non-null tax.
            this.tax = invitem.tax.Tax;
            this.priceSum = invitem.price_sum_net;
        }
    }
}
