namespace Melretix.PaymentFlow.Exceptions
{
    using Melretix.Payments.Models.Transactions;

    public class TransactionNotCreatedException : PaymentFlowException
    {
        /// <summary>
        /// Transaction status. See <see cref="TransactionStatus.status"/>.
        /// </summary>
        public string Status { get; }

        /// <summary>
        /// The page attribute identifier.
        /// </summary>
        public long PageAttributeId { get; }

        /// <summary>
        /// The page attribute id identifies which product page the failed transaction was for.
        /// </summary>
        public TransactionNotCreatedException(string message, string status, long pageAttributeId) : base(message)
        {
            Status = status;
            PageAttributeId = pageAttributeId;
        }
    }
}
