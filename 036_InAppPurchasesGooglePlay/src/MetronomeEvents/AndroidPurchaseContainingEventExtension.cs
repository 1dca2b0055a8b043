/*
 * Copies fields of a billing purchase onto an event. Each read starts with a null-conditional on
 * the purchase, so a null purchase leaves all six properties null.
 */
using System.Linq;
using Android.BillingClient.Api;

namespace InAppPurchases.GooglePlay.MetronomeEvents
{
    using Purchase = global::Android.BillingClient.Api.Purchase;

    internal static class AndroidPurchaseContainingEventExtension
    {
        public static void FillProperties(this IAndroidPurchaseContainingEvent containingEvent, Purchase purchase)
        {
            containingEvent.purchase_original_json = purchase?.OriginalJson;
#pragma warning disable CS0612 // Type or member is obsolete
            // Both the older sku list and the newer product list are recorded, each as its first
            // entry, or null when that list is empty or null.
            containingEvent.sku = purchase?.Skus?.FirstOrDefault();
#pragma warning restore CS0612 // Type or member is obsolete
            containingEvent.product_id = purchase?.Products?.FirstOrDefault();
            containingEvent.purchase_state = purchase?.PurchaseState.ToString();
            containingEvent.purchase_token = purchase?.PurchaseToken;
            containingEvent.obfuscated_account_id = purchase?.AccountIdentifiers.ObfuscatedAccountId;
        }
    }
}
