/*
 * Gives the export one view over six kinds of source record: stock documents, newer stock
 * documents, POS sales reports, invoices, reservation invoices and stock invoices. Each
 * constructor stores one of them. Each computed property checks the fields in its own fixed order
 * and reads from the one that is set. When a record kind has no such data, it falls back to null,
 * zero, an empty string or a new empty object. GetDocuments is the entry point: it fetches one
 * document type for a list of organisations, wraps each record and stamps it with the organisation
 * it came from.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;

namespace bradaLin
{
    public class CommonDocument
    {
        /// <summary>
        /// The document type that GetDocuments reads. The value selects which service and which
        /// record kind are queried.
        /// </summary>
        public enum DocType
        {
            WZ,            
            PZ,
            RW,
            MM,
            RozchódSprzedaży,
            Faktury,
            Zaliczkowe,
            Korekty,
            RaportSprzedaży,
            FakturyRezerwacje,
            FakturyGoStock
        }



        /// <summary>
        /// Each constructor sets one of these; the parameterless constructor leaves all six null.
        /// </summary>
        private Document document;
        private Invoice invoice;
        private InvoiceReservation invoiceRes;
        private PosReport report;
        private GSDocument newdocument;
        private StockInvoice gsInv;

        #region Property

        /// <summary>
        /// Distinct GTU codes of an invoice's items, in first-seen order, and an empty list for
        /// every other kind. Items with a null or empty code are skipped. An item that throws while
        /// it is read is logged to Trace and skipped, so the rest of the list still builds. Codes
        /// GTU_01, empty, GTU_01, GTU_12 give two entries.
        /// </summary>
        public List<String> Gtu
        {
            get
            {
                List<String> gtus = new List<string>();
                if (this.invoice != null)
                {
                    foreach (InvoiceItem item in invoice.invoiceItems)
                    {
                        try
                        {
                            if (item.gtu == null || item.gtu == "")continue;
                            if (!gtus.Contains(item.gtu))
                            {
                                gtus.Add(item.gtu);
                            }

                        }
                        catch (Exception e)
                        {
                            Trace.WriteLine("Bład GTU "+e, "GetGtu");
                            continue;
                        }
                    }
                }
               
                return  gtus;
            }
        }
        /// <summary>
        /// A document with no source yields 0.
        /// </summary>
        public int id
        {
            // Sources are tried in the order document, invoice, report, newer document, stock
            // invoice, reservation invoice.
            get
            {
                if (document != null)
                {
                    return document.id;
                }
                else if (invoice != null)
                {
                    return invoice.id;
                }
                else if (report != null)
                {
                    return report.id;
                }
                else if (newdocument != null)
                {
                    return newdocument.id;
                }
                else if (gsInv != null)
                {
                    return gsInv.id;
                }
                else if (invoiceRes != null)
                {
                    return invoiceRes.id;
                }
                else return 0;
            }
        }

        public Customer Customer
        {
            // Gives null for a stock or newer stock document without a contact, for a stock
            // invoice without a recipient, and for any sales report. For reservation invoices a
            // contact is built from the recipient fields on each read. Its id is 0, so Customer.Id
            // reads "0".
            get
            {
                if (this.invoice != null)
                {
                     return this.invoice.invoiceRecipient.Customer;
                }
                else  if (this.document != null && document.contact != null)
                    {
                    return document.contact.Customer;
                }
                    else if (report != null)
                    {
                return null;
                    }
                    else if (this.newdocument != null && newdocument.contact!=null)
                    {
                        return newdocument.contact.Customer;
                    }
                else if (this.gsInv != null && this.gsInv.recipient != null)
                {
                    return gsInv.recipient.Customer;
                }
                else if (this.invoiceRes != null)
                {
                    return new contact() { name = invoiceRes.recipientName, taxIdNo = invoiceRes.recipientTaxIdNoValue, address = new address(invoiceRes.recipientAddress) }.Customer;
                }
                return null;
            }
        }

        

        /// <summary>
        /// Fills Netto and Brutto on each tax line in place and returns the same list.
        /// </summary>
        public List<InvoiceTax> RecalcTaxes (List<InvoiceTax> TaxList)
        {
            // Only stock documents and stock invoices recompute amounts. They use the rate in
            // tax.amount and the side that taxGross marks as given. Every other kind copies both
            // prices unchanged.
            if (document != null || gsInv!=null)
            {
                if (taxGross)
                {
                    foreach (InvoiceTax tax in TaxList)
                    {
                        // Gross is given and net is derived: 123.00 gross at 23 gives 123.00 /
                        // 1.23 = 100.00. Math.Round on a decimal rounds halves to even, so 0.125
                        // becomes 0.12.
                        decimal pTax = tax.tax.amount;                       
                        tax.Brutto = tax.priceBrutto.amount;
                        tax.Netto = Math.Round(tax.Brutto / ((100 + pTax) / 100), 2);
                    }
                }
                else
                {
                    foreach (InvoiceTax tax in TaxList)
                    {
                        // Net is given and gross is derived: 10.00 net at 8 gives 10.00 * 1.08 =
                        // 10.80.
                        decimal pTax = tax.tax.amount;
                        tax.Netto = tax.priceNetto.amount;
                        tax.Brutto = Math.Round(tax.Netto * ((100 + pTax) / 100), 2);
                    }
                } 
            }
            else
            {
                // Invoices, reports and other kinds already carry both amounts, so both are
                // copied.
                foreach (InvoiceTax tax in TaxList)
                {
                    tax.Netto = tax.priceNetto.amount;
                    tax.Brutto = tax.priceBrutto.amount;
                }
            }
            return TaxList;
        }


        public List<InvoiceTax> Taxex
        {
            get
            {
                if (this.invoice != null)
                {
                    // Passes the invoice's own summary list, so Netto and Brutto are written into
                    // the invoice's objects on every read.
                    return RecalcTaxes(invoice.invoiceSummary.invoiceTaxes);
                }
                else if (this.document != null)
                {
                    // Stock document items are grouped by taxId into one InvoiceTax per rate. The
                    // first item of a rate builds the entry and later ones are merged with add.
                    // Items with tax ids 1, 2, 1 give two entries.
                    Dictionary<int, InvoiceTax> temp = new Dictionary<int, InvoiceTax>();
                    foreach (DocumentItems item in document.orderDocumentItems)
                    {
                        if (temp.ContainsKey(item.tax.taxId))
                        {
                            temp[item.tax.taxId].add(item);
                        }
                        else
                        {
                            temp.Add(item.tax.taxId, new InvoiceTax(item));
                        }
                    }
                    List<InvoiceTax> retval = temp.Values.ToList<InvoiceTax>();
                    return RecalcTaxes(retval);
                }
                else if (report != null)
                {
                    // One entry per report tax. RecalcTaxes then only copies the prices, since a
                    // report is neither a stock document nor a stock invoice.
                    List<InvoiceTax> retval = new List<InvoiceTax>();
                    foreach (ReportTax item in report.taxes)
                    {
                        retval.Add(new InvoiceTax(item));
                    }
                    return RecalcTaxes(retval);
                }
                else if (this.newdocument != null)
                {
                    // Newer stock documents and stock invoices do not go through RecalcTaxes, so
                    // their Netto and Brutto are whatever the InvoiceTax constructors set.
                    List<InvoiceTax> retval = new List<InvoiceTax>();
                    foreach (GSTaxItem item in newdocument.tax_items)
                    {
                        retval.Add(new InvoiceTax(item));
                    }
                    return retval;
                }
                else if(gsInv!=null)
                {
                    List<InvoiceTax> retval = new List<InvoiceTax>();
                    foreach (GSITaxItem item in gsInv.summary.invoice_taxes)
                    {
                        retval.Add(new InvoiceTax(item));
                    }
                    return retval;
                }
                else return null;
            }
        }



        public List<InvoiceItem> Items
        {
            get
            {
                // An invoice returns its own item list, so changes made to it reach the invoice.
                // The other kinds build a new list on each read. Sales reports have no items and
                // give null.
                if (this.invoice != null)
                {
                    return invoice.invoiceItems;
                }
                else if (this.document != null)
                {
                    List<InvoiceItem> retval = new List<InvoiceItem>();
                    foreach (DocumentItems item in document.orderDocumentItems)
                    {
                        retval.Add(item.InvoiceItem);
                    }
                    return retval;
                }
                else if(newdocument!=null)
                {
                    List<InvoiceItem> retval = new List<InvoiceItem>();
                    foreach (GSItem item in newdocument.items)
                    {
                        retval.Add(item.InvoiceItem);
                    }
                    return retval;
                }
                else if (gsInv != null)
                {
                    List<InvoiceItem> retval=new List<InvoiceItem>();
                    foreach(GSInvItem item in gsInv.items)
                    {
                        retval.Add(item.InvoiceItem);
                    }
                    return retval;
                }
                else if (invoiceRes != null)
                {
                    List<InvoiceItem> retval = new List<InvoiceItem>();
                    foreach (InvoiceResItem item in invoiceRes.items)
                    {
                        retval.Add(new InvoiceItem(item));
                    }
                    return retval;
                }
                else return null;
            }
        }

        /// <summary>
        /// Returns null rather than an empty list for stock invoices, and documents with no tags or
        /// custom fields.
        /// </summary>
        public List<InvoicePayment> Payments
        {
            get
            {
                if (this.invoice != null)
                {
                    return invoice.invoicePayments;
                }
                else if (report != null)
                {
                    List<InvoicePayment> retval = new List<InvoicePayment>();
                    foreach (EndAmount item in report.endAmounts)
                    {
                        retval.Add(new InvoicePayment(item));
                    }
                    return retval;
                }
                else if (this.document != null)
                {
                    if (document.tags == null || document.tags.Count==0) return null;
                   
                    List<InvoicePayment> retval = new List<InvoicePayment>();
                    foreach (Tag item in document.tags)
                    {
                        // Only tags whose name starts with @payment count, and the JSON after
                        // "@payment=" is read as a PaymentTag. A document whose tags are all of
                        // other kinds gives an empty list, not null.
                        if (item.name.StartsWith("@payment"))
                        {
                            PaymentTag pp = JsonConvert.DeserializeObject<PaymentTag>(item.name.Replace("@payment=",""));
                            retval.Add(new InvoicePayment(pp));
                        }
                    }
                    return retval;
                }
                else if(this.newdocument !=null)
                {
                    if (newdocument.custom_fields == null || newdocument.custom_fields.Count == 0) return null;
                    List<InvoicePayment> list = new List<InvoicePayment>();
                    InvoicePayment retval = new InvoicePayment();
                    // The custom fields are folded into a single payment, matched by slug; a slug
                    // that appears twice keeps its last value. Date and amount are parsed with the
                    // invariant culture, so an amount must be written like 150.50. A value that
                    // does not parse throws FormatException out of the getter.
                    foreach (CustomField field in newdocument.custom_fields)
                    {
                        if (field.slug == "datapatnoci")
                        {
                            retval.paymentDate = DateTime.Parse(field.value, CultureInfo.InvariantCulture);
                        }
                        else if (field.slug == "formapatnoci")
                        {
                            retval.paymentType = field.value;
                        }
                        else if (field.slug == "kwota")
                        {
                            retval.pricePaid=new Price();
                            retval.pricePaid.amount = decimal.Parse(field.value, CultureInfo.InvariantCulture);
                        }


                    }
                    // The payment is kept only when the formapatnoci field was present. Date and
                    // amount alone give an empty list.
                    if (retval.paymentType != null)
                    {
                        list.Add(retval);
                    }
                    return list;
                }
                else if (this.gsInv != null)
                {
                    return null;
                }
                else if (this.invoiceRes != null)
                {
                    List<InvoicePayment> retval = new List<InvoicePayment>();
                    foreach (InvoiceResPayment item in invoiceRes.payments)
                    {
                        retval.Add(new InvoicePayment(item));
                    }
                    return retval;
                }
                return null;
            }
        }

        public documentNumber DocumentNumber
        {
            get
            {
                if (invoice != null)
                {
                    return invoice.documentNumber;
                }
                else if (document != null)
                {
                    return document.documentNumber;
                }
                else if (newdocument != null)
                {
                    return new documentNumber() {fullNumber = newdocument.document_number };
                }
                else if (report != null)
                {
                    // Reports have no number of their own, so one is built from the terminal and
                    // the opening day. Terminal K1 with fiscal number X and report id 42 gives
                    // RSK1[X]-ddMMyy[42], where the middle part is the opening date as six digits.
                    return new documentNumber() { fullNumber = "RS" + report.terminal.name + "[" + report.terminal.FiscalUniqueNumber + "]-" + report.openDate.ToString("ddMMyy", CultureInfo.InvariantCulture) + "[" + report.id + "]" };
                }
                else if (gsInv != null)
                {
                    return new documentNumber() { fullNumber = gsInv.document_number.full_number };                        
                }
                else if (invoiceRes != null)
                {
                    return new documentNumber() { fullNumber = invoiceRes.fullNumber };
                }
                
                return null;
            }
        }

       
        

        /// <summary>
        /// Reports, stock invoices and reservation invoices give an empty string.
        /// </summary>
        public string ForeginNumber
        {
            get
            {
                if (document != null)
                {
                    return document.externalDocumentNumber;
                }
                else if (invoice != null)
                {
                    return invoice.invoiceType;
                }
                else if(newdocument!=null)
                {
                    return newdocument.reference_number;
                }
                return "";
            }
        }

        public terminal Terminal
        {
            get
            {
                if (report != null)
                {
                    return report.terminal;
                }
               return null;
            }
        }

        public invoiceDates Dates
        {
            get
            {
                if (this.invoice != null)
                {
                    return invoice.invoiceDates;
                }
                else if (document != null)
                {
                    return document.InvoiceDates;
                }
                else if (report != null)
                {
                    // A report's close date serves as the issue, sale and payment date alike.
                    return new invoiceDates() { dateIssue=report.closeDate,datePay = report.closeDate, dateSale=report.closeDate};
                }
                else if (newdocument != null)
                {
                    return newdocument.InvoiceDates;
                }
                else if (gsInv != null)
                {
                    return gsInv.InvoiceDates;
                }
                else if (invoiceRes != null)
                {
                    // Reservation invoices supply only the issue and sale dates; datePay keeps its
                    // default.
                    return new invoiceDates() { dateIssue = invoiceRes.issueDate, dateSale = invoiceRes.saleDate };
                }

                // With no source set, the result is an empty invoiceDates rather than null.
                return new invoiceDates();
            }
        }
        /// <summary>
        /// Zero for every kind except the two stock document kinds.
        /// </summary>
        public int stockId
        {
            get
            {
                if (document != null)
                {
                    return document.stockId;
                }
                else if (newdocument != null)
                {
                    return newdocument.stock_id;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Only stock documents carry a source stock; all other kinds give 0.
        /// </summary>
        public int stockFromId
        {
            get
            {
                if (document != null)
                {
                    return document.stockFromId;
                }
                else
                {
                    return 0;
                }
            }
        }

        public string stockName
        {
            get
            {
                if (document != null)
                {
                    return document.stockName;
                }
                else if (newdocument != null && newdocument.stock!=null)
                {
                    return newdocument.stock.name;
                }
                else return "";
            }
        }
        public string stockFromName
        {
            get
            {
                if (document != null)
                {
                    return document.stockFromName;
                }
                else return "";
            }
        }

        /// <summary>
        /// Reports and reservation invoices have no net total and get a new Price.
        /// </summary>
        public Price Netto
        {
            get
            {
                if (document != null)
                {
                    return document.totalPriceNet;
                }
                else if (invoice != null)
                {
                    return invoice.invoiceSummary.priceSumNetto;
                }
                else if (newdocument != null)
                {
                    return newdocument.total_price_net_money;
                }
                else if(gsInv!=null)
                {
                    // Stock invoices carry no total, so it is summed from the items: items of
                    // 10.00 and 5.50 net give 15.50.
                    Price p = new Price();
                    foreach(GSInvItem item in gsInv.items)
                    {
                        p.amount +=item.price_sum_net.amount;
                    }
                    return p;
                }
                return  new Price() ;
            }
        }
        public Price Brutto
        {
            get
            {
                if (document != null)
                {
                    return document.totalPriceGross;
                }
                else if (invoice != null)
                {
                    return invoice.invoiceSummary.priceSumBrutto;
                }
                else if (report != null)
                {
                    return report.incomeAmount;
                }
                else if (newdocument != null)
                {
                    return newdocument.total_price_gross_money;
                }
                else if (gsInv != null)
                {
                    // Summed the same way from the items' gross sums. A report's gross total is
                    // its incomeAmount.
                    Price p =new Price();
                    foreach(GSInvItem item in gsInv.items)
                    {
                        p.amount += item.price_sum_gross.amount;
                    }
                    return p;
                }
                else if (invoiceRes != null)
                {
                    return invoiceRes.totalPriceGross;
                }
                return new Price();
            }
        }

        /// <summary>
        /// Tells RecalcTaxes which side is given. A stock invoice counts as gross only when
        /// calculation_type is exactly GROSS. Invoices and reports always read false.
        /// </summary>
        public bool taxGross {
            get
            {
                if (document != null)
                {
                    return document.taxGross;
                }
                else if (newdocument!=null)
                {
                    return newdocument.tax_gross;
                }
                else if (gsInv!=null)
                {
                    return gsInv.calculation_type == "GROSS";
                }
                else if (invoiceRes != null)
                {
                    return invoiceRes.taxGross;
                }
                return false;
            }
        }

        /// <summary>
        /// Set by GetDocuments to the organisation the record was fetched for.
        /// </summary>
        public OrgInfo Org { get; set; }
        #endregion

        #region Static

        /// <summary>
        /// Collects documents of one type for every listed organisation; a failed fetch throws, for
        /// invoices and reservation invoices with the failure as the inner exception.
        /// </summary>
        public static List<CommonDocument> GetDocuments(DocType type,DateTime from,DateTime to,List<OrgInfo> ImportOrgs)
        {
            Boolean Goship = true;
            List<CommonDocument> retval=new List<CommonDocument>();

            // With an empty organisation list the loop never runs and the result is empty, so
            // ImportOrgs[0] is read only when an element exists.
            foreach (OrgInfo item in ImportOrgs)
            {
                // A failed invoice fetch for one organisation ends the whole call, and documents
                // already gathered are lost with it.
                if (type == DocType.Faktury||type == DocType.Korekty || type==DocType.Zaliczkowe)
                {
                    try
                    {
                        foreach (Invoice inv in Invoice.GetInvoices(type, from, to, item))
                        {
                            retval.Add(inv.CommonDocument);
                        } 
                    }
                    catch (Exception e)
                    {
                        throw new Exception("Invoices of organisation " + item.id + " could not be read", e);
                    }

                }

                // The else-if chain after this test handles every other type. For reservation
                // invoices, every organisation after the first fetches nothing.
                if (type == DocType.FakturyRezerwacje && item == ImportOrgs[0])
                {
                    try
                    {
                        // Reservation invoices do not depend on the organisation, so they are
                        // fetched once, with the first organisation in the list.
                        foreach (InvoiceReservation inv in InvoiceReservation.GetInvoices(type, from, to))
                        {
                            retval.Add(inv.CommonDocument);
                        }
                    }
                    catch (Exception e)
                    {
                        throw new Exception("Reservation invoices could not be read", e);
                    }
                }
                else if (type == DocType.MM || type == DocType.PZ || type == DocType.RW || type==DocType.WZ)
                {
                    if (Goship == false)
                    {
                        foreach (Document doc in Document.GetDocuments(type, from, to, item))
                        {
                            if (doc.status == "CLOSED")
                            {
                                retval.Add(doc.CommonDocument);
                            }
                        }
                    }
                    else
                    {
                        // Newer stock documents that carry a channel_id are left out.
                        foreach (GSDocument doc in GSDocument.GetDocuments(from, to, item))
                        {
                            if (doc.channel_id != null)
                            {
                                continue;
                            }
                            retval.Add(doc.CommonDocument);
                        }
                    }             
                }
                else if (type==DocType.RozchódSprzedaży)
                {
                            // Exceptions from this branch and the ones below propagate without a
                            // wrapper, unlike the invoice branches.
                            foreach (Document rap in CostReport.GetDocuments(from, to, item))
                            {
                                retval.Add(rap.CommonDocument);
                            }  
                }
                else if(type==DocType.RaportSprzedaży)
                {
                    foreach (PosReport rep in PosReport.GetReports(from, to, item))
                    {
                        // Only SHIFTWORK reports are exported.
                        if(rep.reportType=="SHIFTWORK")
                         retval.Add(new CommonDocument(rep));
                    }
                }
                else if (type == DocType.FakturyGoStock)
                {
                    foreach (StockInvoice inv in StockInvoice.GetDocuments(from, to, item))
                    {

                        // Only closed stock invoices are exported.
                        if (inv.status == "CLOSED")
                        {
                            retval.Add(inv.CommonDocument);
                        }
                    }
                }
                // Runs after each organisation and stamps only entries still without an Org, which
                // are the ones just added. If organisations A and then B yield two and three
                // documents, the first two get A and the last three get B. An entry that already
                // carries an Org keeps it.
                foreach (CommonDocument common in retval)
                {
                    if (common.Org == null) common.Org = item;
                }
            }
            return retval;
        }

        #endregion
        public CommonDocument(Document doc)
        {
            document = doc;
        }

        public CommonDocument(GSDocument doc)
        {
            this.newdocument = doc;
        }
        public CommonDocument(PosReport rep)
        {
            this.report = rep;
        }

        public CommonDocument(Invoice inv)
        {
            this.invoice = inv;
        }

        public CommonDocument(InvoiceReservation inv)
        {
            this.invoiceRes = inv;
        }

        public CommonDocument(StockInvoice gsInv)
        {
            this.gsInv = gsInv;
        }
        /// <summary>
        /// Leaves every source null, so the properties give their empty values: id 0, null
        /// Customer, lists and number, empty strings, new Price and invoiceDates objects, and false
        /// for taxGross.
        /// </summary>
        public CommonDocument()
        {
           
        }
    }
}
