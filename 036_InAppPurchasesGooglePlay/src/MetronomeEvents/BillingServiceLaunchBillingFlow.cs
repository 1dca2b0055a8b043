/*
 * Event for launching a purchase flow on the older sku-details path. Its constructor copies the
 * four sku fields through the sku extension, then sets the account id, which stays null when none
 * is given.
 */
using System;
using Android.BillingClient.Api;

namespace InAppPurchases.GooglePlay.MetronomeEvents
{
    [Obsolete("Used for fallback billing client v4.0.0 purchase only.")]
    public class BillingServiceLaunchBillingFlow : GoogleBillingClientMetronomeEvent,
        ISkuDetailsContainingEvent
    {
        public BillingServiceLaunchBillingFlow(SkuDetails skuDetails, string obfuscatedAccountId = null)
        {
            this.FillProperties(skuDetails);
            obfuscated_account_id = obfuscatedAccountId;
        }

        public override string event_type => "billing_service_launch_billing_flow";
        public string sku_details_original_json { get; set; }
        public string sku { get; set; }
        public string subscription_period { get; set; }
        public string sku_type { get; set; }
        public string obfuscated_account_id { get; set; }
    }
}
