/*
 * Event summarizing a batch of purchase updates: the billing result, the number of purchases, and
 * flat arrays of all their skus and product ids.
 */
using System.Linq;
using InAppPurchases.GooglePlay.Adapters;

namespace InAppPurchases.GooglePlay.MetronomeEvents
{
    public class BillingServicePurchasesUpdateReceived : GoogleBillingClientMetronomeEvent,
        IBillingResultContainingEvent
    {
        public BillingServicePurchasesUpdateReceived(BillingClientResult clientResult)
        {
            this.FillProperties(clientResult.BillingResult);
            updated_purchases_count = clientResult.PurchaseList.Count;
#pragma warning disable CS0612 // Type or member is obsolete
            // SelectMany flattens each purchase's list, so two purchases with one id each give a
            // two-element array. PurchaseList and each purchase's lists have to be non-null here.
            updated_purchases_skus = clientResult.PurchaseList.SelectMany(p => p.Skus).ToArray();
#pragma warning restore CS0612 // Type or member is obsolete
            updated_purchases_product_ids = clientResult.PurchaseList.SelectMany(p => p.Products).ToArray();
        }

        public override string event_type => "billing_service_purchases_update_received";
        public string billing_result_debug_message { get; set; }
        public string billing_response_code { get; set; }
        public int updated_purchases_count { get; set; }
        [System.Obsolete("Used for fallback billing client v4.0.0 purchase only.")]
        public string[] updated_purchases_skus { get; set; }
        public string[] updated_purchases_product_ids { get; set; }
    }
}
