/*
 * Checks three rules on objects built in memory, with no services involved. Taxes are recomputed
 * per rate from item gross prices, the fiscal number is read from printer settings, and a
 * warehouse payment is read from custom fields.
 */
using System.Collections.Generic;
using Xunit;

namespace bradaLin.Tests
{
    public class RulesTests
    {
        /// <summary>
        /// With taxGross set, the expected net comes from the gross. Gross is 123 × 1 + 12.30 × 2 =
        /// 147.60, and 147.60 / 1.23 = 120.00, not the 99 + 2 × 10 = 119 of the items' own net
        /// prices.
        /// </summary>
        private static Document WarehouseDocument()
        {
            tax vat = new tax() { taxId = 1, amount = 23 };
            return new Document()
            {
                taxGross = true,
                orderDocumentItems = new List<DocumentItems>()
                {
                    new DocumentItems() { id = 1, amount = 1, tax = vat, priceNet = new Price() { amount = 99m }, priceGross = new Price() { amount = 123m } },
                    new DocumentItems() { id = 2, amount = 2, tax = vat, priceNet = new Price() { amount = 10m }, priceGross = new Price() { amount = 12.30m } }
                }
            };
        }

        [Fact]
        public void RecalcTaxes_DerivesNetFromGross_OneLinePerRate()
        {
            InvoiceTax gross = Assert.Single(new CommonDocument(WarehouseDocument()).Taxex);
            Assert.Equal(147.60m, gross.Brutto);
            Assert.Equal(120.00m, gross.Netto);
        }

        [Fact]
        public void FiscalNumber_IsTakenFromTheFirstPrinterNameWithAComma_OrIsEmpty()
        {
            // Only the PRINTERS entry counts, so the comma in SCREENS is ignored. Kitchen has no
            // comma, and the next printer gives its second field, FIS001.
            terminal t = new terminal()
            {
                settings = new List<settings>()
                {
                    new settings() { name = "SCREENS", setup = "[{\"Name\":\"Screen,WRONG\"}]" },
                    new settings() { name = "PRINTERS", setup = "[{\"Name\":\"Kitchen\"},{\"Name\":\"Posnet,FIS001,LAN\"}]" }
                }
            };
            Assert.Equal("FIS001", t.FiscalUniqueNumberCalc);
            Assert.Equal("FIS001", t.FiscalUniqueNumber);
            // With no settings at all, the result is an empty string, not null.
            Assert.Equal("", new terminal() { settings = new List<settings>() }.FiscalUniqueNumberCalc);
        }

        [Fact]
        public void WarehousePayment_NeedsAPaymentType_NoCustomFieldsGiveNull()
        {
            // An amount without a payment type gives an empty payment list, while no custom fields
            // at all give null.
            GSDocument amountOnly = new GSDocument() { custom_fields = new List<CustomField>() { new CustomField() { slug = "kwota", value = "10.50" } } };
            Assert.Empty(new CommonDocument(amountOnly).Payments);
            Assert.Null(new CommonDocument(new GSDocument() { custom_fields = new List<CustomField>() }).Payments);
        }
    }
}
