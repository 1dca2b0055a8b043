/*
 * Describes a product with a decimal price, price and currency strings, a localized title, and a
 * subscription period and introductory discount that may be null. The using directive reaches
 * SkProductDiscount, which is declared inside a doubly nested namespace.
 */
using Telrania.Purchases.IosStoreKit.Models.Telrania.Purchases.IosStoreKit.Models;

namespace Telrania.Purchases.IosStoreKit.Models
{
    public class SkProduct
    {
        /// <summary>
        /// Shared with SkProductSubscriptionPeriod, which pairs one of these units with a count.
        /// </summary>
        public enum PeriodUnit
        {
            Day,
            Week,
            Month,
            Year
        }
        
        public string ProductIdentifier { get; set; }

        public decimal Price { get; set; }

        public string PriceString { get; set; }

        public string CurrencyCode { get; set; }

        public string CurrencySymbol { get; set; }

        public string LocalizedTitle { get; set; }

        public string LocalizedPrice { get; set; }

        public SkProductSubscriptionPeriod SubscriptionPeriod { get; set; }

        public SkProductDiscount IntroductoryPrice { get; set; }
    }
}
