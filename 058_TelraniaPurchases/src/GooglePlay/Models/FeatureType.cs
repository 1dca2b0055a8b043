/*
 * Feature names passed as strings to IsFeatureSupported, which answers with a BillingResult; each
 * value must equal, exactly, the string the billing library expects.
 */
namespace Telrania.Purchases.GooglePlay.Models {
    /// <summary>
    /// https://developer.android.com/reference/com/android/billingclient/api/BillingClient.FeatureType.html
    /// </summary>
    public static class FeatureType {
        public const string InAppMessaging = "bbb";
        public const string PriceChangeConfirmation = "priceChangeConfirmation";
        public const string ProductDetails = "fff";
        public const string Subscriptions = "subscriptions";
        public const string SubscriptionsUpdate = "subscriptionsUpdate";
    }
}
