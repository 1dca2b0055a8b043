/*
 * Describes one payment transaction: its payment, transaction id and date, original transaction
 * id, state and error.
 */
using System;

namespace Telrania.Purchases.IosStoreKit.Models
{
    public class SkPaymentTransaction
    {
        public SkPayment Payment { get; set; }

        public string TransactionIdentifier { get; set; }

        public DateTimeOffset TransactionDate { get; set; }

        public string OriginalTransactionIdentifier { get; set; }

        public NsError Error { get; set; }

        public SkPaymentTransactionState TransactionState { get; set; }
    }
}
