/*
 * Copies the four sku-details fields (original JSON, sku, subscription period and type) onto an
 * event, for the older sku-details purchase path only.
 */
using System;
using Android.BillingClient.Api;

namespace InAppPurchases.GooglePlay.MetronomeEvents
{
    [Obsolete("Used for fallback billing client v4.0.0 purchase only.")]
    internal static class SkuDetailsContainingEventExtension
    {
        public static void FillProperties(this ISkuDetailsContainingEvent containingEvent, SkuDetails skuDetails)
        {
            containingEvent.sku_details_original_json = skuDetails.OriginalJson;
            containingEvent.sku = skuDetails.Sku;
            containingEvent.subscription_period = skuDetails.SubscriptionPeriod;
            containingEvent.sku_type = skuDetails.Type;
        }
    }
}
