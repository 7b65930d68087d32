// Example of the library's use: signs in to the services named in settings.json, reads the
// documents of one type in a date range and prints them.
// dotnet run --project example -- <DocType> <from yyyy-MM-dd> <to yyyy-MM-dd>
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json.Linq;
using DocType = bradaLin.CommonDocument.DocType;

namespace bradaLin.Example
{
    public static class Program
    {
        /// <summary>
        /// Returns 2 for bad arguments, 1 when sign-in yields no organisation list, and 0 after
        /// printing.
        /// </summary>
        public static int Main(string[] args)
        {
            DocType type;
            DateTime from, to;
            // Enum.TryParse here is case-sensitive and also accepts a number given as text. Both
            // dates must match yyyy-MM-dd exactly in the invariant culture.
            if (args.Length != 3 || !Enum.TryParse(args[0], out type)
                || !DateTime.TryParseExact(args[1], "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out from)
                || !DateTime.TryParseExact(args[2], "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out to))
            {
                Console.Error.WriteLine("usage: dotnet run --project example -- <" + string.Join("|", Enum.GetNames(typeof(DocType))) + "> <from yyyy-MM-dd> <to yyyy-MM-dd>");
                return 2;
            }

            // settings.json is read from the build output folder, not the working directory. A
            // missing file throws out of Main.
            JObject settings = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "settings.json")));
            // Sections pos, stock and stockNew need serwer, email, password, clientId and
            // clientSecret, and pos and stock also need orgId. The reservation section needs
            // serwer and apiKey. A missing section makes its indexing throw.
            JToken pos = settings["pos"], stock = settings["stock"], gs = settings["stockNew"], res = settings["reservation"];
            Api.InitPOS((string)pos["serwer"], (string)pos["email"], (string)pos["password"], (string)pos["clientId"], (string)pos["clientSecret"], (int)pos["orgId"]);
            Api.InitStock((string)stock["serwer"], (string)stock["email"], (string)stock["password"], (string)stock["clientId"], (string)stock["clientSecret"], (int)stock["orgId"]);
            Api.InitStockNew((string)gs["serwer"], (string)gs["email"], (string)gs["password"], (string)gs["clientId"], (string)gs["clientSecret"]);
            Api.InitReservation((string)res["serwer"], (string)res["apiKey"]);

            // Only one service is signed in to, chosen by type: RozchódSprzedaży uses the stock
            // service, the five warehouse kinds use the newer stock service, and every other kind,
            // reservation invoices included, uses the POS service.
            List<OrgInfo> orgs;
            if (type == DocType.RozchódSprzedaży)
            {
                Api.GetStockToken();
                orgs = OrgInfo.StockOrganizations;
            }
            else if (type == DocType.WZ || type == DocType.PZ || type == DocType.RW || type == DocType.MM || type == DocType.FakturyGoStock)
            {
                Api.GetStockTokenNew();
                orgs = OrgInfo.StockOrganizationsNew;
            }
            else
            {
                Api.GetPOSToken();
                orgs = OrgInfo.PosOrganizations;
            }
            // A null list is treated as failed sign-in; the tests expect a rejected password to
            // give a null token.
            if (orgs == null)
            {
                Console.Error.WriteLine("Sign-in failed: check settings.json.");
                return 1;
            }

            // One call covers every organisation of the chosen service.
            List<CommonDocument> docs = CommonDocument.GetDocuments(type, from, to, orgs);
            foreach (CommonDocument doc in docs)
            {
                Print(doc);
            }
            Console.WriteLine(docs.Count + " document(s)");
            return 0;
        }

        private static void Print(CommonDocument doc)
        {
            Console.WriteLine(doc.Org.name + " | id " + doc.id + " | " + doc.DocumentNumber.fullNumber);
            Console.WriteLine("  dates: issue " + Day(doc.Dates.dateIssue) + ", sale " + Day(doc.Dates.dateSale) + ", pay " + Day(doc.Dates.datePay));
            Customer customer = doc.Customer;
            Console.WriteLine("  customer: " + (customer == null ? "-" : customer.name + ", tax no. " + customer.taxIdNo));
            Console.WriteLine("  net " + Amount(doc.Netto) + ", gross " + Amount(doc.Brutto));
            // Taxex, Items and Payments may be null (a transfer's Payments is null in the tests),
            // so each null list is replaced by an empty one.
            foreach (InvoiceTax tax in doc.Taxex ?? new List<InvoiceTax>())
            {
                // tax.tax.amount is printed as the rate with a %, while Netto and Brutto are plain
                // decimals rather than Price.
                Console.WriteLine("  tax " + tax.tax.amount + "%: net " + tax.Netto + ", gross " + tax.Brutto);
            }
            foreach (InvoiceItem item in doc.Items ?? new List<InvoiceItem>())
            {
                // priceSum is used when present; otherwise the item's price is shown.
                Console.WriteLine("  item " + item.id + " " + item.name + ": " + Amount(item.priceSum ?? item.price));
            }
            foreach (InvoicePayment payment in doc.Payments ?? new List<InvoicePayment>())
            {
                Console.WriteLine("  payment " + payment.paymentType + " " + Amount(payment.pricePaid) + (payment.IsTransfer ? " (transfer)" : ""));
            }
            if (doc.Gtu.Count > 0)
            {
                Console.WriteLine("  GTU: " + string.Join(", ", doc.Gtu));
            }
        }

        /// <summary>
        /// An unset DateTime equals DateTime.MinValue and prints as -. For example,
        /// default(DateTime) gives -.
        /// </summary>
        private static string Day(DateTime date)
        {
            return date == DateTime.MinValue ? "-" : date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A null Price prints as -. Amounts use the invariant culture, so the decimal separator is
        /// always a dot.
        /// </summary>
        private static string Amount(Price price)
        {
            return price == null ? "-" : price.amount.ToString(CultureInfo.InvariantCulture);
        }
    }
}
