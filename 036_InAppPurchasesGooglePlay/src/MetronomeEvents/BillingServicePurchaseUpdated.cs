/*
 * Event for one purchase update that pairs a purchase with a billing result. The purchase
 * extension fills the purchase fields, leaving all of them null for a null purchase, and the
 * result extension fills code and message.
 */
using Android.BillingClient.Api;

namespace InAppPurchases.GooglePlay.MetronomeEvents
{
    using Purchase = global::Android.BillingClient.Api.Purchase;

    public class BillingServicePurchaseUpdated : GoogleBillingClientMetronomeEvent,
        IBillingResultContainingEvent,
        IAndroidPurchaseContainingEvent
    {
        public BillingServicePurchaseUpdated(Purchase purchase, BillingResult billingResult)
        {
            this.FillProperties(purchase);
            this.FillProperties(billingResult);
        }

        public override string event_type => "billing_service_purchase_updated";
        public string billing_result_debug_message { get; set; }
        public string billing_response_code { get; set; }
        public string purchase_original_json { get; set; }
        /// <summary>
        /// Set from the purchase's first sku and kept for the older sku path alongside product_id,
        /// which the newer path fills from the first product id.
        /// </summary>
        [System.Obsolete("Used for fallback billing client v4.0.0 purchase only.")]
        public string sku { get; set; }
        public string product_id { get; set; }
        public string purchase_state { get; set; }
        public string purchase_token { get; set; }
        public string obfuscated_account_id { get; set; }
    }
}
