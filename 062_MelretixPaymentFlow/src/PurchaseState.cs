namespace Melretix.PaymentFlow
{
    /// <summary>
    /// Different ways to complete a successful transaction.
    /// </summary>
    public enum PurchaseState
    {
        /// <summary>
        /// CancelledByUser is included among the successful completion states.
        /// </summary>
        CancelledByUser,
        PurchaseCompleted,
        AlreadyAcknowledged
    }
}
