namespace Telrania.Purchases.Amazon.Models
{
    /// <summary>
    /// Defines product types for items sold in Amazon Appstore
    /// </summary>
    public static class ProductType
    {
        /// <summary>
        /// A consumable that can be purchased more than once. Once the purchase is notified as fulfilled, the purchase is no longer in the Receipt history maintained by AmazonSDK.
        /// </summary>
        public const string Consumable = "CONSUMABLE";

        /// <summary>
        /// Unlocks functionality within your app. Entitlements remain in the Receipt history maintained by AmazonSDK, even after they've been notified as fulfilled. Purchases can expire.
        /// </summary>
        public const string Entitled = "ENTITLED";

        /// <summary>
        /// Unlocks functionality within your app for a limited time. Subscriptions remain in the Receipt history maintained by the Amazon Appstore SDK, even after they've been notified as fulfilled, and continue to appear until they expire. - Android only.
        /// </summary>
        public const string Subscription = "SUBSCRIPTION";
    }
}
