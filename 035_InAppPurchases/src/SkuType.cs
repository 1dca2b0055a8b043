namespace InAppPurchases
{
    /// <summary>
    /// Undefined means no SKU type has been set.
    /// </summary>
    public enum SkuType
    {
        /// <summary>SKU type is not set.</summary>
        Undefined = 0,

        /// <summary>One-time purchase.</summary>
        InApp = 1,

        /// <summary>Recurring payment.</summary>
        Subscription = 2
    }
}
