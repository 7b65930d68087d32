using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using DocType = bradaLin.CommonDocument.DocType;

namespace bradaLin.Tests
{
    /// <summary>
    /// One test a job, through the library's own calls against the services' stand-in, checked
    /// against stubs/Services/sample.json.
    /// </summary>
    public class JobsTests : IClassFixture<StandIn>
    {
        /// <summary>
        /// The one range passed to every document query, so every expected record in the sample
        /// data must fall inside it.
        /// </summary>
        private static readonly DateTime From = new DateTime(2024, 3, 1), To = new DateTime(2024, 3, 31);
        private readonly StandIn stand;

        public JobsTests(StandIn stand)
        {
            this.stand = stand;
            // Runs before every test because the sign-in test ends by putting wrong passwords into
            // Api; without it, later tests would get null tokens.
            stand.Init();
        }

        /// <summary>
        /// An unforced sign-in reuses a live token and then hands back the organisation list that
        /// the library keeps.
        /// </summary>
        private static List<OrgInfo> PosOrgs()
        {
            Api.GetPOSToken();
            return OrgInfo.PosOrganizations;
        }

        [Fact]
        public void SignIn_KeepsTokenUntilForced_ReloadsOrganisations_WrongPasswordGivesNull()
        {
            TokenInfo pos = Api.GetPOSToken(true);
            Assert.False(string.IsNullOrEmpty(pos.access_token));
            Assert.InRange(pos.ExpireOn, DateTime.Now.AddSeconds(3400), DateTime.Now.AddSeconds(3480));
            // While the token has not expired, an unforced call gives back the very same TokenInfo
            // object.
            Assert.Same(pos, Api.GetPOSToken());
            Assert.NotEqual(pos.access_token, Api.GetPOSToken(true).access_token);
            // Setting ExpireOn to now makes the kept token count as expired, so the next unforced
            // call signs in again and gives a different object.
            TokenInfo expired = Api.POSToken;
            expired.ExpireOn = DateTime.Now;
            Assert.NotSame(expired, Api.GetPOSToken());
            Assert.Equal(new[] { 1, 2 }, OrgInfo.PosOrganizations.Select(o => o.id));

            Assert.NotNull(Api.GetStockToken(true));
            Assert.Equal(new[] { 10 }, OrgInfo.StockOrganizations.Select(o => o.id));
            Assert.NotNull(Api.GetStockTokenNew(true));
            Assert.Equal(new[] { 20 }, OrgInfo.StockOrganizationsNew.Select(o => o.id));

            Api.InitPOS(stand.Address + "pos/", "kasa@example.com", "wrong", "pos-client", "pos-secret", 1);
            Assert.Null(Api.GetPOSToken(true));
            Api.InitStock(stand.Address + "stock/", "magazyn@example.com", "wrong", "stock-client", "stock-secret", 10);
            Assert.Null(Api.GetStockToken(true));
            Api.InitStockNew(stand.Address + "stocknew/", "sklep@example.com", "wrong", "gs-client", "gs-secret");
            Assert.Null(Api.GetStockTokenNew(true));
        }

        [Fact]
        public void Organisations_AndStocks_AreFoundById()
        {
            // GetOrgById searches the list it is given, and an id that is absent gives null.
            Assert.Equal("Kawiarnia", OrgInfo.GetOrgById(2, PosOrgs()).name);
            Assert.Null(OrgInfo.GetOrgById(3, PosOrgs()));

            // GetStockStocks fills the static StockInfo.Stocks that the next line reads, so this
            // call must come first.
            StockInfo.GetStockStocks(10);
            Assert.Equal(new[] { "Magazyn główny", "Bar" }, StockInfo.Stocks.Select(s => s.name));
            Assert.Equal("Magazyny", StockInfo.GetOrgById(10, OrgInfo.GeStockOrganizations()).name);
        }

        [Fact]
        public void Invoices_OfEachKind_ComeWithTheirOrganisation()
        {
            // Both POS organisations are queried; one invoice is expected from each, in
            // organisation order, each tagged with its own organisation.
            List<CommonDocument> docs = CommonDocument.GetDocuments(DocType.Faktury, From, To, PosOrgs());
            Assert.Equal(new[] { 101, 201 }, docs.Select(d => d.id));
            Assert.Equal(new[] { 1, 2 }, docs.Select(d => d.Org.id));

            CommonDocument doc = docs[0];
            Assert.Equal("FV/1/03/2024", doc.DocumentNumber.fullNumber);
            Assert.Equal("NORMAL", doc.ForeginNumber);
            Assert.Equal(new DateTime(2024, 3, 5, 12, 0, 0), doc.Dates.dateIssue);
            Assert.Equal("Jan Kowalski", doc.Customer.name);
            Assert.Equal("5250001009", doc.Customer.taxIdNo);
            Assert.Equal("Warszawa", doc.Customer.address.city);
            Assert.Equal(new[] { "Obiad", "Kawa", "Ciasto" }, doc.Items.Select(i => i.name));
            Assert.Equal(new[] { "GTU_12" }, doc.Gtu);
            // The totals on the next line are the sums of these tax lines: 100 + 50 = 150 net and
            // 123 + 54 = 177 gross.
            Assert.Equal(new[] { (100m, 123m), (50m, 54m) }, doc.Taxex.Select(t => (t.Netto, t.Brutto)));
            Assert.Equal((150m, 177m), (doc.Netto.amount, doc.Brutto.amount));
            Assert.Equal(new[] { true, false }, doc.Payments.Select(p => p.IsTransfer));

            // The other two POS invoice kinds each find exactly one record.
            Assert.Equal(new[] { 102 }, CommonDocument.GetDocuments(DocType.Zaliczkowe, From, To, PosOrgs()).Select(d => d.id));
            Assert.Equal(new[] { 103 }, CommonDocument.GetDocuments(DocType.Korekty, From, To, PosOrgs()).Select(d => d.id));
        }

        [Fact]
        public void InvoiceFetchFailures_ReachTheCaller()
        {
            List<OrgInfo> unknown = new List<OrgInfo>() { new OrgInfo() { id = 99, serverParameters = new serverParameters() { fullAddress = stand.Address + "nowhere/" } } };
            Assert.Contains("99", Assert.ThrowsAny<Exception>(() => CommonDocument.GetDocuments(DocType.Faktury, From, To, unknown)).Message);
            Api.InitReservation(stand.Address + "reservation/", "wrong");
            Assert.ThrowsAny<Exception>(() => CommonDocument.GetDocuments(DocType.FakturyRezerwacje, From, To, unknown));
        }

        [Fact]
        public void ReservationInvoices_ComeOnce_WithTheirContent()
        {
            // PosOrgs holds two organisations, yet each reservation invoice is expected only once,
            // and both are tagged with organisation 1.
            List<CommonDocument> docs = CommonDocument.GetDocuments(DocType.FakturyRezerwacje, From, To, PosOrgs());
            Assert.Equal(new[] { 701, 702 }, docs.Select(d => d.id));
            Assert.All(docs, d => Assert.Equal(1, d.Org.id));

            CommonDocument doc = docs[0];
            Assert.Equal("FR/1/03/2024", doc.DocumentNumber.fullNumber);
            Assert.Equal((new DateTime(2024, 3, 5), new DateTime(2024, 3, 4)), (doc.Dates.dateIssue, doc.Dates.dateSale));
            // 540 is the gross total, and taxGross is expected to be true for reservation
            // invoices.
            Assert.Equal((540m, true), (doc.Brutto.amount, doc.taxGross));
            Assert.Equal(("Pensjonat Pod Lasem", "7360001122"), (doc.Customer.name, doc.Customer.taxIdNo));
            Assert.Equal(("Leśna 3", "Zakopane", "34-500"), (doc.Customer.address.street, doc.Customer.address.city, doc.Customer.address.zipCode));
            InvoiceItem item = Assert.Single(doc.Items);
            Assert.Equal((1, "Nocleg", 270m, 8m), (item.id, item.name, item.price.amount, item.tax.amount));
            InvoicePayment payment = Assert.Single(doc.Payments);
            Assert.Equal((1, "Przelew", 540m, new DateTime(2024, 3, 6), true, true),
                (payment.id, payment.paymentType, payment.pricePaid.amount, payment.paymentDate, payment.paid, payment.IsTransfer));
            // The second invoice's single payment is expected not to count as a transfer.
            Assert.False(Assert.Single(docs[1].Payments).IsTransfer);
        }

        [Fact]
        public void WarehouseDocuments_SkipChannelOnes_TakePaymentAndDatesFromCustomFields()
        {
            // Signing in first is needed so that StockOrganizationsNew holds organisation 20.
            Api.GetStockTokenNew();
            // Per the test name, channel documents are skipped, so only one WZ is left in the
            // range.
            CommonDocument doc = Assert.Single(CommonDocument.GetDocuments(DocType.WZ, From, To, OrgInfo.StockOrganizationsNew));
            Assert.Equal(501, doc.id);
            Assert.Equal(20, doc.Org.id);
            Assert.Equal("WZ/GS/1", doc.DocumentNumber.fullNumber);
            Assert.Equal("ZAM/15", doc.ForeginNumber);
            Assert.Equal((5, "Sklep 1"), (doc.stockId, doc.stockName));
            Assert.Equal(("Odbiorca", "2223334455", "Gdańsk"), (doc.Customer.name, doc.Customer.taxIdNo, doc.Customer.address.city));
            Assert.Equal(new DateTime(2024, 3, 8, 10, 0, 0), doc.Dates.dateIssue);
            // The pay date and the single payment below both come from custom fields. The payment
            // date matches datePay, and 123.00 matches the gross of the tax line.
            Assert.Equal(new DateTime(2024, 3, 22), doc.Dates.datePay);
            Assert.Equal(new DateTime(2024, 3, 9), doc.Dates.deliverDate);
            InvoicePayment payment = Assert.Single(doc.Payments);
            Assert.Equal(("TRANSFER", 123.00m, new DateTime(2024, 3, 22)), (payment.paymentType, payment.pricePaid.amount, payment.paymentDate));
            InvoiceTax tax = Assert.Single(doc.Taxex);
            Assert.Equal((23m, 100m, 123m), (tax.tax.amount, tax.Netto, tax.Brutto));
            Assert.Equal("Chleb", Assert.Single(doc.Items).name);
        }

        [Fact]
        public void CostReport_GivesOneDocumentPerStockAndDay_EachWithItsOwnId()
        {
            Api.GetStockToken();
            // One document per stock and day, numbered 1, 2, 3 in output order across stocks. In
            // each row gross is net × 1.23: 50 → 61.5, 40 → 49.2, 20 → 24.6.
            List<CommonDocument> docs = CommonDocument.GetDocuments(DocType.RozchódSprzedaży, From, To, OrgInfo.StockOrganizations);
            Assert.Equal(new[] { (1, "Magazyn główny", 5, 50m, 61.5m), (2, "Magazyn główny", 6, 40m, 49.2m), (3, "Bar", 5, 20m, 24.6m) },
                docs.Select(d => (d.id, d.stockName, d.Dates.dateIssue.Day, d.Netto.amount, d.Brutto.amount)));
            // Report documents carry organisation 10 and empty (not null) item and tax lists.
            Assert.All(docs, d => Assert.Equal((10, 0, 0), (d.Org.id, d.Items.Count, d.Taxex.Count)));
        }

        [Fact]
        public void ShiftReports_CarryFiscalNumberAndDetails()
        {
            CommonDocument doc = Assert.Single(CommonDocument.GetDocuments(DocType.RaportSprzedaży, From, To, PosOrgs()));
            Assert.Equal(1, doc.Org.id);
            Assert.Equal("RSK1[ABC12345]-050324[42]", doc.DocumentNumber.fullNumber);
            Assert.Equal(new DateTime(2024, 3, 5, 22, 0, 0), doc.Dates.datePay);
            Assert.Equal(640m, doc.Brutto.amount);
            // 440 + 200 = 640, the gross total above. The tax lines also sum to 640 gross: 492 +
            // 148.
            Assert.Equal(new[] { ("CASH", 440m), ("CARD", 200m) }, doc.Payments.Select(p => (p.paymentType, p.pricePaid.amount)));
            Assert.Equal(new[] { (400m, 492m), (137.04m, 148m) }, doc.Taxex.Select(t => (t.Netto, t.Brutto)));

            // GetReports takes a single organisation, and the details of report 42 are loaded by
            // its id.
            PosReport report = PosReport.GetReports(From, To, PosOrgs()[0]).Single(r => r.id == 42);
            Assert.Equal(31, report.details.billsCount);
        }

        [Fact]
        public void StockInvoices_OnlyClosed_TotalsSummedFromItems_AllPages()
        {
            Api.GetStockTokenNew();
            List<CommonDocument> docs = CommonDocument.GetDocuments(DocType.FakturyGoStock, From, To, OrgInfo.StockOrganizationsNew);
            Assert.Equal(new[] { 601 }.Concat(Enumerable.Range(1000, 500)), docs.Select(d => d.id));
            CommonDocument doc = docs[0];
            Assert.Equal("FV/GS/1/03/2024", doc.DocumentNumber.fullNumber);
            Assert.Equal("Firma Sp. z o.o.", doc.Customer.name);
            Assert.Equal(new DateTime(2024, 3, 11), doc.Dates.dateIssue);
            // As with POS invoices, the totals are the sums of the tax lines: 100 + 50 and 123 +
            // 54.
            Assert.Equal((150m, 177m), (doc.Netto.amount, doc.Brutto.amount));
            Assert.True(doc.taxGross);
            Assert.Equal(new[] { (100m, 123m), (50m, 54m) }, doc.Taxex.Select(t => (t.Netto, t.Brutto)));
            Assert.Equal(new[] { "Usługa", "Dostawa" }, doc.Items.Select(i => i.name));
        }

        [Fact]
        public void OldStockDocuments_HaveStockNames_TagPayments_RecalculatedTaxes()
        {
            // An OrgInfo with only an id is enough here. Document.GetDocuments is called directly,
            // and its CommonDocument is read afterwards.
            OrgInfo org = new OrgInfo() { id = 10 };
            Document purchase = Assert.Single(Document.GetDocuments(DocType.PZ, From, To, org));
            Assert.Equal("Magazyn główny", purchase.stockName);
            CommonDocument doc = purchase.CommonDocument;
            Assert.Equal("FV/DOST/77", doc.ForeginNumber);
            Assert.Equal("Hurtownia", doc.Customer.name);
            Assert.Equal(new[] { (119m, 146.37m), (3.71m, 4.01m) }, doc.Taxex.Select(t => (t.Netto, t.Brutto)));
            InvoicePayment payment = Assert.Single(doc.Payments);
            // The one payment, 150.38, equals the sum of the gross tax lines above: 146.37 + 4.01.
            Assert.Equal(("BANK", 150.38m, true), (payment.paymentType, payment.pricePaid.amount, payment.IsTransfer));

            Document transfer = Assert.Single(Document.GetDocuments(DocType.MM, From, To, org));
            // A transfer carries both its target stock name and its source stock name, and its
            // common form has null Payments.
            Assert.Equal(("Bar", "Magazyn główny"), (transfer.stockName, transfer.stockFromName));
            Assert.Null(transfer.CommonDocument.Payments);
        }
    }
}
