/*
 * Event that records a purchase call on the product-details path, with one constructor for
 * one-time products and one for subscription offers. Both fill product id, product type and
 * account id. The one-time form adds the offer's formatted price; the subscription form adds base
 * plan id, offer id and a pricing summary, and leaves the other form's fields null.
 */
using System.Linq;
using Android.BillingClient.Api;
using InAppPurchases.GooglePlay.Extension;

namespace InAppPurchases.GooglePlay.MetronomeEvents
{
    public class BillingServicePurchaseProductCalled : GoogleBillingClientMetronomeEvent,
        IProductDetailsContainingEvent
    {
        public BillingServicePurchaseProductCalled(ProductDetails productDetails, ProductDetails.OneTimePurchaseOfferDetails offerDetails, string obfuscatedAccountId = null)
        {
            this.FillProperties(productDetails);
            obfuscated_account_id = obfuscatedAccountId;
            inapp_offer_price = offerDetails.FormattedPrice;
        }
        public BillingServicePurchaseProductCalled(ProductDetails productDetails, ProductDetails.SubscriptionOfferDetails offerDetails, string obfuscatedAccountId = null)
        {
            this.FillProperties(productDetails);
            obfuscated_account_id = obfuscatedAccountId;
            subs_base_plan_id = offerDetails.BasePlanId;
            subs_offer_id = offerDetails.OfferId;
            // Joins each pricing phase's short text with "; " in list order. For example, a free
            // trial phase followed by a monthly infinite phase gives two descriptions separated by
            // a semicolon.
            subs_pricing_description = string.Join("; ", offerDetails.PricingPhases.PricingPhaseList.Select(pp => pp.ToShortDescription()));
        }

        public override string event_type => "billing_service_purchase_product_called";
        public string product_id { get; set; }
        public string product_type { get; set; }
        public string obfuscated_account_id { get; set; }
        public string inapp_offer_price { get; set; }
        public string subs_base_plan_id { get; set; }
        public string subs_offer_id { get; set; }
        public string subs_pricing_description { get; set; }
    }
}
