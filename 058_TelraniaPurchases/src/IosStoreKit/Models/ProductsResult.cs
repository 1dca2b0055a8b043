/*
 * Groups the products, the identifiers reported invalid, and an error from one product request.
 */
namespace Telrania.Purchases.IosStoreKit.Models
{
    public class ProductsResult
    {
        public SkProduct[] Products { get; set; }

        public string[] InvalidProductIdentifiers { get; set; }

        public NsError Error { get; set; }
    }
}
