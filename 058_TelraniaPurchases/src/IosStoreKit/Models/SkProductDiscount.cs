/*
 * Describes a product discount: id, price, localized price, number of periods, period, payment
 * mode and type. It is declared inside a nested namespace, so other files must import
 * Telrania.Purchases.IosStoreKit.Models.Telrania.Purchases.IosStoreKit.Models to use it.
 */
namespace Telrania.Purchases.IosStoreKit.Models
{
    namespace Telrania.Purchases.IosStoreKit.Models
    {
        public class SkProductDiscount
        {
            public enum DiscountPaymentMode
            {
                PayAsYouGo,
                PayUpFront,
                FreeTrial
            }

            public enum DiscountType
            {
                Introductory,
                Subscription
            }

            public string Identifier { get; set; }

            public decimal Price { get; set; }

            public string LocalizedPrice { get; set; }

            public int NumberOfPeriods { get; set; }

            public SkProductSubscriptionPeriod SubscriptionPeriod { get; set; }

            public DiscountPaymentMode PaymentMode { get; set; }

            public DiscountType Type { get; set; }
        }
    }
}
