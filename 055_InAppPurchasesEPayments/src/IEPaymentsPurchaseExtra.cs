namespace InAppPurchases.EPayments
{
    /// <summary>
    /// Represents some additional context necessary for a successful EPayments purchase.
    /// </summary>
    public interface IEPaymentsPurchaseExtra
    {
        /// <summary>
        /// Sent with StartPurchase as the app's own transaction id.
        /// </summary>
        string AppTransactionId { get; }
    }
}
