/*
 * A product counts as a subscription exactly when its subscription period is not null.
 */
namespace Telrania.Purchases.IosStoreKit.Models
{
    public static class SkProductExtension
    {
        public static bool IsSubscription(this SkProduct product)
        {
            return product.SubscriptionPeriod != null;
        }
    }
}
