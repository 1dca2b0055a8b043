namespace Melretix.PaymentFlow.Exceptions
{
    using Melretix.Payments.Models.Transactions;

    public class PaymentTransactionFailedException : PaymentFlowException
    {
        /// <summary>
        /// Gets the failed transaction status. See <see cref="TransactionStatus"/> for available values.
        /// </summary>
        public string TransactionStatus { get; }

        /// <summary>
        /// Only a PENDING status counts as recoverable; any other status, including null, does not.
        /// </summary>
        public bool CanRecover => TransactionStatus == "PENDING";

        public PaymentTransactionFailedException(string message, string transactionStatus) : base(message)
        {
            TransactionStatus = transactionStatus;
        }
    }
}
