/*
 * Pairs a product identifier with an application username string.
 */
namespace Telrania.Purchases.IosStoreKit.Models
{
    public class SkPayment
    {
        public string ProductIdentifier { get; set; }

        public string ApplicationUsername { get; set; }
    }
}
