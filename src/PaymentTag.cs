/*
 * JSON payload of a document tag starting with "@payment=", read by CommonDocument.Payments.
 */
using System;

namespace bradaLin
{
    public class PaymentTag
    {
        public string paymentMethod { get; set; }
        public DateTime paymentDate { get; set; }
        public decimal amount { get; set; }
    }
}
