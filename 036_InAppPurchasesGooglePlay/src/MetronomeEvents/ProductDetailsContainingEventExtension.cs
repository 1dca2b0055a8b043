/*
 * Copies product id and product type from product details onto any event that implements the
 * product-details interface.
 */
using Android.BillingClient.Api;

namespace InAppPurchases.GooglePlay.MetronomeEvents
{
    internal static class ProductDetailsContainingEventExtension
    {
        public static void FillProperties(this IProductDetailsContainingEvent containingEvent, ProductDetails productDetails)
        {
            containingEvent.product_id = productDetails.ProductId;
            containingEvent.product_type = productDetails.ProductType;
        }
    }
}
