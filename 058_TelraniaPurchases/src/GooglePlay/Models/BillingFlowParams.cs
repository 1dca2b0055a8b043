/*
 * Parameters for launching a purchase: account identifiers, the product details to buy, an offer
 * token, and subscription update settings that carry the old purchase token and a replacement
 * mode.
 */
namespace Telrania.Purchases.GooglePlay.Models
{
    public class BillingFlowParams
    {
        public AccountIdentifiers AccountIdentifiers { get; set; }
        public ProductDetails[] ProductDetails { get; set; }
        public string OfferToken { get; set; }
        public SubscriptionUpdateParams SubscriptionUpdateParameters { get; set; }

        public class SubscriptionUpdateParams
        {
            /// <summary>
            /// The numbers are set explicitly and skip 4, so a member's position in the list does
            /// not give its numeric value.
            /// </summary>
            public enum ReplacementMode
            {
                UnknownReplacementMode = 0,
                WithTimeProration = 1,
                ChargeProratedPrice = 2,
                WithoutProration = 3,
                ChargeFullPrice = 5,
                Deferred = 6
            }

            public string OldPurchaseToken { get; set; }

            public ReplacementMode SubscriptionReplacementMode { get; set; }
        }
    }
}
