namespace Telrania.Purchases.IosStoreKit.Models
{
    /// <summary>
    /// Provides constants for the different states of payment transactions.
    /// https://developer.apple.com/library/ios/documentation/StoreKit/Reference/SKPaymentTransaction_Class/index.html#//apple_ref/c/tdef/SKPaymentTransactionState
    /// </summary>
    public enum SkPaymentTransactionState : long
    {
        /// <summary>
        /// The transaction is being processed by the App Store
        /// </summary>
        Purchasing,
        
        /// <summary>
        /// The user successfully paid
        /// </summary>
        Purchased,
        
        /// <summary>
        /// An error occurred, or the user cancelled the payment (check the <code>error</code> property in the transaction).
        /// </summary>
        Failed,
        
        /// <summary>
        /// Restored from previous version
        /// </summary>
        Restored,

        /// <summary>
        /// The transaction is in the queue, but its final status is pending external action (e.g. waiting for parent's permission)
        /// </summary>
        Deferred
    }
}
