namespace Melretix.PaymentFlow.Exceptions
{
    using System;
    using InAppPurchases;

    public class PurchaseFailedException : PaymentFlowException
    {
        /// <summary>
        /// Gets the reason of backend's transaction failure.
        /// </summary>
        public string Reason { get; }

        /// <summary>
        /// Reason carries the backend's failure reason separately from the display message.
        /// </summary>
        public PurchaseFailedException(string message, string reason, Exception innerException = null) : base(message, innerException)
        {
            Reason = reason;
        }
    }
}
