using Melretix.Payments.Models.Transactions;

namespace Melretix.PaymentFlow
{
    /// <summary>
    /// The server's status strings that the flow compares against, from the create answer
    /// (Transaction.Status) and from the update and status answers (TransactionStatus.Status).
    /// </summary>
    internal static class TransactionStatuses
    {
        public const string PurchaseUnavailable = Transaction.Status.PurchaseUnavailable;
        public const string Ok = TransactionStatus.Status.Ok;
        public const string InProcess = TransactionStatus.Status.InProcess;
        public const string Pending = TransactionStatus.Status.Pending;
        public const string AlreadyProvided = TransactionStatus.Status.AlreadyProvided;
        public const string FulfilledExternally = TransactionStatus.Status.FulfilledExternally;
        public const string AcknowledgedByUser = TransactionStatus.Status.AcknowledgedByUser;
    }
}
