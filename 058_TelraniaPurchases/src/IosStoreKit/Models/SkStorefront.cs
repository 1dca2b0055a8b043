/*
 * Holds a storefront's country code and identifier strings.
 */
namespace Telrania.Purchases.IosStoreKit.Models
{
    public class SkStorefront
    {
        public string CountryCode { get; set; }

        public string Identifier { get; set; }
    }
}
