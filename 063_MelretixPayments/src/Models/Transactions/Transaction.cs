/*
 * Result of a create call: a status string and an optional ticket that the status, update and
 * cancel calls take.
 */
namespace Melretix.Payments.Models.Transactions
{
    public class Transaction
    {
        public string status;
        public long? transactionTicket;

        /// <summary>
        /// Known status values. status is a plain string, and nothing restricts it to these.
        /// </summary>
        public static class Status
        {
            public const string Ok = "OK";
            public const string TransactionRejected = "TRANSACTION_REJECTED";
            public const string PurchaseUnavailable = "PURCHASE_UNAVAILABLE";
        }
    }
}
