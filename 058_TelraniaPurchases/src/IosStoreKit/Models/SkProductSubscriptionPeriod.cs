/*
 * Expresses a length as a count of day, week, month or year units.
 */
namespace Telrania.Purchases.IosStoreKit.Models
{
    public class SkProductSubscriptionPeriod
    {
        public int NumberOfUnits { get; set; }

        public SkProduct.PeriodUnit Unit { get; set; }
    }
}
