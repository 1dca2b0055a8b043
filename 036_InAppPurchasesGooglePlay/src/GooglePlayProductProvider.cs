/*
 * Supplies products to the ProductProvider base by fetching details through
 * GooglePlayBillingService and converting each one into a Product keyed by its id. The billing
 * service's IsProductDetailsFeatureSupported picks the ProductDetails path or the older SkuDetails
 * path. Prices come from the one-time offer for in-app products or from the first pricing phase of
 * the first subscription offer, and the currency symbol is looked up from the currency code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.BillingClient.Api;
using Java.Util;
using XLog;
using Currency = Java.Util.Currency;

namespace InAppPurchases.GooglePlay
{
    public class GooglePlayProductProvider : ProductProvider
    {
        private static readonly Logger Log = LogManager.Default.GetLogger(nameof(GooglePlayProductProvider));

        private readonly GooglePlayBillingService _billingService;

        public GooglePlayProductProvider(GooglePlayBillingService billingService)
        {
            _billingService = billingService;
        }

        /// <summary>
        /// Reports success at once without calling the billing service.
        /// </summary>
        public override Task<bool> Initialize()
        {
            return Task.FromResult(true);
        }

        /// <summary>
        /// The results are projected lazily with Select, so ToProduct runs only when the caller
        /// enumerates the sequence, and only products that the billing service returned appear in
        /// it.
        /// </summary>
        protected override async Task<IEnumerable<KeyValuePair<string, Product>>> GetAvailableProductsFromSource(
            string[] productNames, bool invalidateCache)
        {
            if (_billingService.IsProductDetailsFeatureSupported)
            {
                var detailsList =
                    await _billingService.GetProductDetails(productNames).ConfigureAwait(false);
                return detailsList.Select(
                    detail =>
                    {
                        return new KeyValuePair<string, Product>(detail.ProductId, ToProduct(detail));
                    });
            }
            else
            {
                var detailsList =
                    await _billingService.GetSkuDetails(productNames).ConfigureAwait(false);
                return detailsList.Select(
                    detail => { return new KeyValuePair<string, Product>(detail.Sku, ToProduct(detail)); });
            }
        }

        /// <summary>
        /// Each SKU detail is marked available, whatever its type, with price fields copied
        /// directly.
        /// </summary>
        [Obsolete("Use only for fallback QuerySkuDetails in BillingClient v4.0")]
        private Product ToProduct(SkuDetails skuDetails)
        {
            var product = new Product(skuDetails.Sku)
            {
                CurrencyCode = skuDetails.PriceCurrencyCode,
                FormattedPrice = skuDetails.Price,
                CurrencySymbol = GetCurrencySymbol(skuDetails.PriceCurrencyCode),
                IsAvailable = true
            };
            return product;
        }

        /// <summary>
        /// Starts from a Product holding only the id; price fields are filled only for the inapp
        /// and subs types, and a subscription with no offer or no pricing phase keeps them unset
        /// and unavailable.
        /// </summary>
        private Product ToProduct(ProductDetails productDetails)
        {
            var product = new Product(productDetails.ProductId);

            if (productDetails.ProductType == "inapp")
            {
                var oneTimeOfferDetails = productDetails.GetOneTimePurchaseOfferDetails();
                product.CurrencyCode = oneTimeOfferDetails.PriceCurrencyCode;
                product.FormattedPrice = oneTimeOfferDetails.FormattedPrice;
                product.CurrencySymbol = GetCurrencySymbol(oneTimeOfferDetails.PriceCurrencyCode);
                product.IsAvailable = true;
            }

            if (productDetails.ProductType == "subs")
            {
                // Only the first offer and its first pricing phase are read; example: offers [o1,
                // o2] where o1 has phases [p1, p2] take p1's price and currency.
                var subscriptionOfferDetails = productDetails.GetSubscriptionOfferDetails()?.FirstOrDefault();
                var firstOrDefault = subscriptionOfferDetails?.PricingPhases.PricingPhaseList.FirstOrDefault();
                if (firstOrDefault != null)
                {
                    product.CurrencyCode = firstOrDefault.PriceCurrencyCode;
                    product.FormattedPrice = firstOrDefault.FormattedPrice;
                    product.CurrencySymbol = GetCurrencySymbol(firstOrDefault.PriceCurrencyCode);
                    product.IsAvailable = true;
                }
            }

            return product;
        }

        /// <summary>
        /// Uses Java's Currency lookup; an unknown or invalid code is logged and gives an empty
        /// symbol instead of throwing.
        /// </summary>
        private static string GetCurrencySymbol(string currencyCode)
        {
            try
            {
                return Currency.GetInstance(currencyCode).Symbol;
            }
            catch (Exception exception)
            {
                Log.Warn("Failed to parse Currency Code", exception);
                return string.Empty;
            }
        }
    }
}
