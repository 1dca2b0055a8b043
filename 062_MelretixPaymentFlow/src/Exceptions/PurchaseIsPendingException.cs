namespace Melretix.PaymentFlow.Exceptions
{
    using System.Threading;
    using Melretix.PaymentFlow.Models;

    /// <summary>
    /// Will be thrown if <see cref="IPaymentFlowService.RecoverPurchaseAsync(string, CancellationToken)"/> or <see cref="IPaymentFlowService.RecoverPurchaseAsync(RecoverablePurchase, CancellationToken)"/> is being called for a purchase in pending status.
    /// <seealso cref="IPaymentFlowService.RecoverPurchaseAsync(string, CancellationToken)"/>
    /// <seealso cref="IPaymentFlowService.RecoverPurchaseAsync(RecoverablePurchase, CancellationToken)"/>
    /// </summary>
    public class PurchaseIsPendingException : PaymentFlowException
    {
        /// <summary>
        /// The mobile product name.
        /// </summary>
        public string ProductName { get; }

        /// <summary>
        /// The transaction ticket.
        /// </summary>
        public long TransactionTicket { get; }

        /// <summary>
        /// The ticket is kept so the caller can retry recovery for the same transaction later.
        /// </summary>
        public PurchaseIsPendingException(string productName, long transactionTicket) : base($"Cannot complete transaction for Pending status purchases. Product name : '{productName}' .")
        {
            ProductName = productName;
            TransactionTicket = transactionTicket;
        }
    }
}
