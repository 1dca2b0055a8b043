namespace InAppPurchases
{
    /// <summary>
    /// Zero is UserCanceled, not an unset value, so a purchase that was never given a status reads
    /// as canceled.
    /// </summary>
    public enum PurchaseStatus
    {
        /// <summary> The user canceled the purchase. </summary>
        UserCanceled = 0,
        /// <summary> The user purchased the product. </summary>
        Purchased = 1,
        /// <summary> Beginning of the purchase process was failed becase of any errors. </summary>
        Failed = 2,
        /// <summary> The user has started the purchase. Waiting for confirmation from the store. </summary>
        Pending = 3,
        /// <summary> The store reports that the user already owns the product. </summary>
        ItemAlreadyOwned = 4
    }
}
