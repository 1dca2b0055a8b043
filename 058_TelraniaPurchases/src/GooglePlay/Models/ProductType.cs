/*
 * Lowercase product-type strings passed to QueryPurchasesAsync and QueryProductDetailsAsync.
 */
namespace Telrania.Purchases.GooglePlay.Models {
    public static class ProductType {
        public const string InApp = "inapp";
        public const string Subs = "subs";
    }
}
