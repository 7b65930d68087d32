/*
 * Maps the stock service's invoice JSON: a response envelope with errors and data, and each
 * invoice's customer, contact, items, bank account, dates, number and tax summary. The property
 * names follow the snake_case JSON fields and must keep matching them for those fields to be
 * filled. GsInvCustomer, GSInvItem and GSITax convert themselves into the program's shared
 * Customer, InvoiceItem and tax types, building a new object on each read.
 */
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;

namespace bradaLin
{
    public class StockInvoicePack
    {
        public string errors { get; set; }
        public List<StockInvoice> data { get; set; }
    }
    public class GSInvContact
    {
        public string phone_number { get; set; }
        public string email { get; set; }
        public string others { get; set; }
        public int id { get; set; }
    }
    public class GsInvCustomer
    {
        public int id { get; set; }
        public string name { get; set; }
        public string name2 { get; set; }
        public string tax_id_no { get; set; }
        public string business_register_no { get; set; }
        public GSAdress address { get; set; }
        public gsInvoiceBank bank_account { get; set; }
        public Customer Customer
        {
            get
            {
                return new Customer(this);
            }
        }
    }
    /// <summary>
    /// CommonDocument adds up price_sum_net and price_sum_gross over all items to get a stock
    /// invoice's net and gross totals.
    /// </summary>
    public class GSInvItem
    {
        public int id { get; set; }
        public string external_id { get; set; }
        public string name { get; set; }
        public string comment { get; set; }
        public decimal quantity { get; set; }
        public decimal volume { get; set; }
        public string measure_type { get; set; }
        public string pkwiu { get; set; }
        public Price price { get; set; }
        public Price price_gross { get; set; }
        public Price price_net { get; set; }
        public Price price_sum_net { get; set; }
        public Price price_sum_gross { get; set; }
        public int tax_id { get; set; }
        public GSTax tax { get; set; }

        public InvoiceItem InvoiceItem
        {
            get
            {
                return new InvoiceItem(this);
            }
        }
    }
    public class gsInvoiceBank
    {
        public string name { get; set; }
        public string number { get; set; }
    }
    public class gsinvoiceDates
    {
        public DateTime issue_date { get; set; }
        public DateTime sale_date { get; set; }
        public DateTime pay_date { get; set; }
    }
    /// <summary>
    /// CommonDocument reads only full_number, which it uses as the document number.
    /// </summary>
    public class GStockNumber
    {
        public string type_name { get; set; }
        public int number { get; set; }
        public int month { get; set; }
        public int year { get; set; }
        public string full_number { get; set; }
        public string prefix { get; set; }
        public string suffix { get; set; }
    }
    /// <summary>
    /// Each entry of invoice_taxes becomes one InvoiceTax in CommonDocument.Taxex for a stock
    /// invoice.
    /// </summary>
    public class StockInvoiceSummary
    {
        public List<GSITaxItem> invoice_taxes { get; set; }
    }
    public class GSITaxItem
    {
        public int id { get; set; }
        public Price price_net { get; set; }
        public Price price_gross { get; set; }
        public Price price_tax { get; set; }
        public GSITax tax { get; set; }
    }
    public class GSITax
    {
        public int id { get; set; }
        public decimal amount { get; set; }
        public tax Tax {
            get
            {
                return new tax(this); 
            }
        }
    }
}
