namespace Telrania.Purchases.QuavilorStore.Models {
    /// <summary>
    /// An attribute of Item refunded status list
    /// </summary>
    public enum StatusCode {
        /// <summary>
        /// Implicitly numbered 0 to 5; UnexpectedServiceError jumps to 9, so insert new members
        /// only with explicit values.
        /// </summary>
        Success,
        InvalidPurchaseID,
        FailedOrder,
        NonConsumebleItem,
        AlredyConsumed,
        UnauthorizedUser,
        UnexpectedServiceError = 9
    }
}
