/*
 * Converts between this library's SkuType and the billing client's product type strings. Toward
 * the client, anything other than Subscription becomes the in-app type; back from it, an unknown
 * string becomes Undefined. So Undefined goes out as in-app and returns as InApp, and the two
 * directions are not exact inverses.
 */
using Android.BillingClient.Api;

namespace InAppPurchases.GooglePlay
{
    public static class SkuTypeHelper
    {
        public static string ToBillingServiceSkuType(this SkuType type)
        {
            return type switch
            {
                SkuType.InApp => BillingClient.SkuType.Inapp,
                SkuType.Subscription => BillingClient.SkuType.Subs,
                _ => BillingClient.SkuType.Inapp
            };
        }

        public static SkuType ToSkuType(string billingClientProductType)
        {
            return billingClientProductType switch
            {
                BillingClient.SkuType.Inapp => SkuType.InApp,
                BillingClient.SkuType.Subs => SkuType.Subscription,
                _ => SkuType.Undefined
            };
        }
    }
}
