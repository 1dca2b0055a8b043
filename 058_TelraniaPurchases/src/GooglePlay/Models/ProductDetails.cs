/*
 * Describes one product by its name fields, id and type, with a one-time offer and a list of
 * subscription offers. Each subscription offer carries a base plan id, offer id, token, tags and
 * ordered pricing phases. Each phase gives a billing cycle count, a period string, a formatted
 * price, an amount in micros, a currency code and a recurrence mode.
 */
using System.Collections.Generic;

namespace Telrania.Purchases.GooglePlay.Models
{
    public class ProductDetails
    {
        public class OneTimePurchaseOfferDetails
        {
            public string FormattedPrice { get; set; }
            /// <summary>
            /// The amount is in millionths of the currency unit, so 4990000 means 4.99.
            /// </summary>
            public long PriceAmountMicros { get; set; }
            public string PriceCurrencyCode { get; set; }
        }

        public class SubscriptionOfferDetails
        {
            public string BasePlanId { get; set; }
            public string OfferId { get; set; }
            public string OfferToken { get; set; }
            public string[] OfferTags { get; set; }
            public List<PricingPhase> PricingPhases { get; set; }
        }


        public class PricingPhase
        {
            public int BillingCycleCount { get; set; }
            public string BillingPeriod { get; set; }
            public string FormattedPrice { get; set; }
            /// <summary>
            /// Divide by 1,000,000 to get the amount; for example, 990000 is 0.99.
            /// </summary>
            public long PriceAmountMicros { get; set; }
            public string PriceCurrencyCode { get; set; }
            public RecurrenceMode RecurrenceMode { get; set; }
        }

        /// <summary>
        /// Values start at 1, so a default RecurrenceMode of 0 matches no member.
        /// </summary>
        public enum RecurrenceMode
        {
            InfiniteRecurring = 1,
            FiniteRecurring = 2,
            NonRecurring = 3
        }

        public string Description { get; set; }
        public string Name { get; set; }
        public string ProductType { get; set; }
        public string ProductId { get; set; }
        public string Title { get; set; }

        public OneTimePurchaseOfferDetails OneTimePurchaseOffer { get; set; }

        public List<SubscriptionOfferDetails> SubscriptionOfferDetailsList { get; set; }
    }
}
