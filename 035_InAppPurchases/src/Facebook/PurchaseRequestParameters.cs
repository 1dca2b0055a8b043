/*
 * Bundles the product name, URL, SKU type, request id and quantity passed to
 * IFacebookPurchaseService.RequestPurchase.
 */
namespace InAppPurchases.Facebook
{
    public class PurchaseRequestParameters
    {
        public string ProductName { get; set; }
        public string ProductUrl { get; set; }
        public SkuType SkuType { get; set; }
        public string RequestId { get; set; }
        public int Quantity { get; set; }
    }
}
