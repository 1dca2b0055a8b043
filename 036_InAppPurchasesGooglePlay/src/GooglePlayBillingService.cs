/*
 * Wraps a BillingService built on the activity's Android activity and turns its billing results
 * into purchases, response codes or typed exceptions. Product and SKU details are queried once as
 * in-app and once as subscription, then kept in two concurrent dictionaries keyed by product id,
 * so later lookups by the same id skip the billing query. Every choice between the ProductDetails
 * API and the older SkuDetails API follows IsProductDetailsFeatureSupported, read from the wrapped
 * service at each call. FindPurchase chains a details lookup, type resolution and a purchase
 * query. Payment settings open the Play Store subscriptions page through a view intent.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.BillingClient.Api;
using Android.Content;
using InAppPurchases.Android.Common;
using InAppPurchases.GooglePlay.Adapters;
using InAppPurchases.GooglePlay.Exceptions;
using InAppPurchases.GooglePlay.Extension;
using XLog;
using Application = Android.App.Application;

namespace InAppPurchases.GooglePlay
{
    using Purchase = global::Android.BillingClient.Api.Purchase;

    public class GooglePlayBillingService : IDisposable
    {
        /// <summary>
        /// Used when no product id is given; the deeplink format below takes the product id as {0}
        /// and the app's package name as {1}.
        /// </summary>
        private const string PlayStoreSubscriptionUrl = "https://play.google.com/store/account/subscriptions";
        private const string PlayStoreSubscriptionDeeplinkUrl = "https://play.google.com/store/account/subscriptions?sku={0}&package={1}";

        private static readonly Logger Log = LogManager.Default.GetLogger(nameof(GooglePlayBillingService));

        private readonly BillingService _service;
        private readonly global::Android.App.Activity _mainActivity;

        /// <summary>
        /// Cache of ProductDetails keyed by ProductId; entries are added only after a successful
        /// query and nothing here removes them, so a cached entry is reused for the life of this
        /// service.
        /// </summary>
        private readonly ConcurrentDictionary<string, ProductDetails>
          _productDetailsInventory =
            new ConcurrentDictionary<string, ProductDetails>();

        /// <summary>
        /// Cache for the older SKU path, keyed by Sku and filled from both the in-app and the
        /// subscription query.
        /// </summary>
        private readonly ConcurrentDictionary<string, SkuDetails> _skuDetailsInventory =
            new ConcurrentDictionary<string, SkuDetails>();

        /// <summary>
        /// The Android activity is kept for starting the settings intent and is also handed to the
        /// BillingService created here, which Dispose later releases.
        /// </summary>
        public GooglePlayBillingService(IActivity activity)
        {
            _mainActivity = activity.Activity;
            _service = new BillingService(activity.Activity);
        }

        public BillingServiceCapabilities Capabilities => _service.Capabilities;

        /// <summary>
        /// Selects between ProductDetails and SkuDetails handling in this class and in
        /// GooglePlayProductProvider.
        /// </summary>
        public bool IsProductDetailsFeatureSupported => _service.IsProductDetailsFeatureSupported;

        public async Task<BillingServiceCapabilities> Initialize()
        {
            return await _service.Initialize().ConfigureAwait(false);
        }

        public async Task<Purchase> PurchaseProduct(ProductDetails productDetails, string obfuscatedAccountId = null)
        {
            if (productDetails == null)
            {
                throw new ArgumentNullException(nameof(productDetails));
            }

            BillingClientResult result;
            try
            {
                result = await _service
                    .PurchaseProductAsync(productDetails, obfuscatedAccountId)
                    .ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                throw new BillingException(
                    $"Purchase request failed for productId '{productDetails.ProductId}'",
                    exception);
            }

            return GetProductFromResult(result, productDetails.ProductId);
        }
        
        /// <summary>
        /// Same flow for the SKU API, launched with LaunchBillingFlow and matched by Sku.
        /// </summary>
        [Obsolete("Use only for fallback QuerySkuDetails in BillingClient v4.0")]
        public async Task<Purchase> PurchaseProduct(SkuDetails skuDetails, string obfuscatedAccountId = null)
        {
            if (skuDetails == null)
            {
                throw new ArgumentNullException(nameof(skuDetails));
            }

            BillingClientResult result;
            try
            {
                result = await _service
                    .LaunchBillingFlow(skuDetails, obfuscatedAccountId)
                    .ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                throw new BillingException($"Purchase request failed for sku '{skuDetails.Sku}'", exception);
            }

            return GetProductFromResult(result, skuDetails.Sku);
        }

        /// <summary>
        /// Maps a billing result to one purchase: a user cancel throws PurchaseCanceledException,
        /// ItemAlreadyOwned throws PurchaseAlreadyOwnedException, and any other non-OK code throws
        /// PurchaseResponseException. On success it returns the purchase whose Products list (or
        /// Skus on the older API) contains productId, else the first purchase. Example: purchases
        /// [A, B] with productId listed only by B returns B; if neither lists it, A is returned.
        /// </summary>
        private Purchase GetProductFromResult(BillingClientResult result, string productId)
        {
            // Cancellation is checked before IsOk so that it gets its own exception type instead
            // of the generic response exception.
            if (result.IsUserCancelled())
            {
                throw new PurchaseCanceledException("Purchase is cancelled by user.", result);
            }

            if (!result.IsOk())
            {
                var responseCode = result.BillingResult.ResponseCode;
                switch (responseCode)
                {
                    case BillingResponseCode.ItemAlreadyOwned:
                        throw new PurchaseAlreadyOwnedException("Purchase already owned by user", result);
                    default:
                        throw new PurchaseResponseException(
                            $"Purchase failed for productId '{productId}', with code '{responseCode}'", result);
                }
            }

            var purchaseList = result.PurchaseList;
            // Several purchases are only logged; the selection below still returns a single one.
            if (purchaseList.Count > 1)
            {
                Log.Warn($"Purchase count == {purchaseList.Count} != 1");
            }

            return (_service.IsProductDetailsFeatureSupported
                        ? purchaseList.FirstOrDefault(p => p.Products.Contains(productId))
                        : purchaseList.FirstOrDefault(p => p.Skus.Contains(productId))) ??
                   purchaseList[0];
        }

        /// <summary>
        /// A null or empty token is rejected before any billing call; the acknowledge response code
        /// is returned as is, so a failed acknowledge does not throw here.
        /// </summary>
        public async Task<BillingResponseCode> AcknowledgePurchase(string purchaseToken)
        {
            if (string.IsNullOrEmpty(purchaseToken))
            {
                throw new ArgumentNullException(nameof(purchaseToken), "PurchaseToken is null or empty string.");
            }

            var acknowledgePurchaseResult = await _service.AcknowledgePurchase(purchaseToken).ConfigureAwait(false);
            return acknowledgePurchaseResult.ResponseCode;
        }

        /// <summary>
        /// Returns the consume response code; a returned token that differs from the requested one
        /// is logged as an error but does not change the returned code.
        /// </summary>
        public async Task<BillingResponseCode> ConsumePurchase(string purchaseToken)
        {
            if (string.IsNullOrEmpty(purchaseToken))
            {
                throw new ArgumentNullException(nameof(purchaseToken), "PurchaseToken is null or empty string.");
            }

            var consumeResult = await _service.ConsumePurchase(purchaseToken).ConfigureAwait(false);
            if (consumeResult.PurchaseToken != purchaseToken)
            {
                Log.Error("Something went wrong purchase token for consumed product does not match request " +
                          purchaseToken + " != " + consumeResult.PurchaseToken);
            }

            return consumeResult.BillingResult.ResponseCode;
        }

        /// <summary>
        /// Resolves the product's type from cached or freshly queried details, queries purchases of
        /// that type, and returns the first purchase whose first product id (or first Sku) equals
        /// productId. Returns null when the type cannot be resolved or no purchase matches. Only
        /// the first id of each purchase is compared, whereas GetProductFromResult searches each
        /// purchase's whole list.
        /// </summary>
        public async Task<Purchase> FindPurchase(string productId)
        {
            var type = await GetProductType(productId);
            if (type == null)
            {
                return null;
            }

            var purchases = await GetPurchases(type).ConfigureAwait(false);

            for (var i = 0; i < purchases.Count; i++)
            {
                var purchaseProductId = _service.IsProductDetailsFeatureSupported
                    ? purchases[i].Products?.FirstOrDefault()
                    : purchases[i].Skus?.FirstOrDefault();

                if (purchaseProductId == productId)
                {
                    return purchases[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Yields ProductType or Type from the details lookups, or null when no details come back
        /// for the id; a failed query reaches the caller as a BillingException from the query
        /// helpers.
        /// </summary>
        private async Task<string> GetProductType(string productId)
        {
            string type;

            if (_service.IsProductDetailsFeatureSupported)
            {
                var product = await GetProductDetails(productId);
                type = product?.ProductType;
            }
            else
            {
                var product = await GetSkuDetail(productId);
                type = product?.Type;
            }

            return type;
        }

        /// <summary>
        /// A failed query is logged but not thrown, and result.PurchaseList is returned in both
        /// cases, so callers get whatever list the service placed in a failed result.
        /// </summary>
        public async Task<IList<Purchase>> GetPurchases(string productType)
        {
            Log.Debug($"QueryPurchases with type = '{productType}'.");

            var result = await _service.QueryPurchases(productType).ConfigureAwait(false);
            if (!result.IsOk())
            {
                var error = "QueryPurchases failed for productType = " + productType + " " +
                            result.BillingResult.ToDebugString();
                Log.Error(error);
            }

            return result.PurchaseList;
        }

        /// <summary>
        /// A cache hit returns at once; otherwise the single id is queried as in-app and as
        /// subscription and the first returned detail is used. When nothing comes back,
        /// productDetails still holds the null that the missed TryGetValue assigned, so null is
        /// returned.
        /// </summary>
        public async Task<ProductDetails> GetProductDetails(string productId)
        {
            if (_productDetailsInventory.TryGetValue(productId, out var productDetails))
            {
                return productDetails;
            }

            var productDetailsList =
                await GetAndCacheProductDetails(new[] { productId }).ConfigureAwait(false);
            if (productDetailsList.Count > 0)
            {
                productDetails = productDetailsList[0];
            }

            return productDetails;
        }

        public async Task<IList<ProductDetails>> GetProductDetails(
            IList<string> productIds)
        {
            // The cache answers only when every requested id is present; one missing id sends the
            // whole list to the billing service, and the result then holds only the details it
            // returned, in-app ones before subscription ones. An empty list satisfies All, so it
            // returns an empty list without any query.
            if (productIds.All(p => _productDetailsInventory.ContainsKey(p)))
            {
                Log.Debug($"Return all cached product details. Count : {productIds.Count}");
                return productIds.Select(name => _productDetailsInventory[name]).ToList();
            }

            var detailsList =
                await GetAndCacheProductDetails(productIds).ConfigureAwait(false);
            return detailsList;
        }

        [Obsolete("Use only for fallback QuerySkuDetails in BillingClient v4.0")]
        public async Task<SkuDetails> GetSkuDetail(string productName)
        {
            // Same cache-then-query lookup as GetProductDetails, for the SKU API; a miss with no
            // results returns null.
            if (_skuDetailsInventory.TryGetValue(productName, out var detail))
            {
                return detail;
            }

            var detailsList =
                await GetAndCacheSkuDetails(new[] { productName }).ConfigureAwait(false);
            if (detailsList.Count > 0)
            {
                detail = detailsList[0];
            }

            return detail;
        }
        
        [Obsolete("Use only for fallback QuerySkuDetails in BillingClient v4.0")]
        public async Task<IEnumerable<SkuDetails>> GetSkuDetails(IList<string> productNames)
        {
            // As with product details, one uncached name re-queries the whole list, and an empty
            // list returns empty without a query.
            if (productNames.All(p => _skuDetailsInventory.ContainsKey(p)))
            {
                Log.Debug($"Return all cached sku details. Count : {productNames.Count}");
                return productNames.Select(name => _skuDetailsInventory[name]).ToList();
            }

            var detailsList =
                await GetAndCacheSkuDetails(productNames).ConfigureAwait(false);
            return detailsList;
        }

        /// <summary>
        /// Passing null selects the general subscriptions page instead of the deeplink.
        /// </summary>
        public Task OpenPaymentSettings()
        {
            return OpenPaymentSettingsForProduct(null);
        }

        [Obsolete("Use OpenPaymentSettingsForProduct")]
        public Task OpenPaymentSettingsWithSku(string productId = null)
        {
            return OpenPaymentSettingsForProduct(productId);
        }
        
        /// <summary>
        /// A non-null product id is formatted into the deeplink with this app's package name; an
        /// empty string is not null and so still takes the deeplink path. Any failure while
        /// building or starting the intent is logged and rethrown as PaymentSettingsException. The
        /// work is done synchronously, so the returned task has already completed.
        /// </summary>
        public Task OpenPaymentSettingsForProduct(string productId)
        {
            try
            {
                var url = productId == null
                    ? PlayStoreSubscriptionUrl
                    : string.Format(PlayStoreSubscriptionDeeplinkUrl, productId, Application.Context.PackageName);

                var intent = new Intent(Intent.ActionView);
                intent.SetData(global::Android.Net.Uri.Parse(url));
                _mainActivity.StartActivity(intent);
            }
            catch (Exception exception)
            {
                Log.Error("Open payment settings failed.", exception);
                throw new PaymentSettingsException(
                    $"Open payment settings with productId={productId} failed.", exception);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Disposes the owned BillingService; the two caches are left untouched.
        /// </summary>
        public void Dispose()
        {
            _service.Dispose();
        }

        /// <summary>
        /// Builds one query list per product type from the same ids, for example ids [a, b] become
        /// two in-app entries and two subscription entries, and sends the in-app query first.
        /// Results are appended in-app first, then subscription. A failing in-app query throws
        /// before the subscription query is sent.
        /// </summary>
        private async Task<IList<ProductDetails>> GetAndCacheProductDetails(IList<string> productIds)
        {
            var results = new List<ProductDetails>();
            var inappProducts = productIds.Select(p => { return QueryProductDetailsParams.Product.NewBuilder().SetProductId(p).SetProductType("inapp").Build(); }).ToList();
            var inappResults = await GetAndCacheProductDetails(inappProducts);
            results.AddRange(inappResults);

            var subsProducts = productIds.Select(p =>
              {
                  return QueryProductDetailsParams.Product.NewBuilder().SetProductId(p).SetProductType("subs")
                      .Build();
              }).ToList();
            var subsResults = await GetAndCacheProductDetails(subsProducts);
            results.AddRange(subsResults);

            return results;
        }

        /// <summary>
        /// Sends one QueryProductDetails call; on OK each returned detail is added to the result
        /// and stored in the cache under its ProductId, replacing any older entry. A non-OK result
        /// and any exception from the call both reach the caller as a BillingException, after the
        /// failure is logged.
        /// </summary>
        private async Task<IList<ProductDetails>> GetAndCacheProductDetails(IList<QueryProductDetailsParams.Product> products)
        {
            var results = new List<ProductDetails>();
            try
            {
                var productDetailsResult = await _service.QueryProductDetails(products).ConfigureAwait(false);
                if (productDetailsResult.Result.IsOk())
                {
                    results.AddRange(productDetailsResult.ProductDetails);
                    Log.Debug($"QueryProductDetails results count: {results.Count}");
                    foreach (var result in productDetailsResult.ProductDetails)
                    {
                        _productDetailsInventory[result.ProductId] = result;
                    }
                }
                else
                {
                    Log.Warn("QueryProductDetails productDetailsResult = " + productDetailsResult.Result.ToDebugString());
                    throw new BillingException("Request QueryProductDetails failed. " +
                                               productDetailsResult.Result.ToDebugString());
                }
            }
            catch (Exception exception)
            {
                Log.Error("Request QueryProductDetails failed.", exception);
                throw new BillingException("Request QueryProductDetails failed.", exception);
            }

            return results;
        }
        
        /// <summary>
        /// Queries the SKUs as in-app, then as subscriptions; a non-OK result for either type is
        /// only logged, so the other type's details still come back. Only exceptions from the calls
        /// become a BillingException. Each detail found is then cached under its Sku, and a later
        /// duplicate replaces an earlier one.
        /// </summary>
        [Obsolete("Use only for fallback QuerySkuDetails in BillingClient v4.0")]
        private async Task<IList<SkuDetails>> GetAndCacheSkuDetails(IList<string> skus)
        {
            var results = new List<SkuDetails>();
            try
            {
                var skuDetailsResult = await _service.QuerySkuDetails(skus, "inapp").ConfigureAwait(false);
                if (skuDetailsResult.Result.IsOk())
                {
                    results.AddRange(skuDetailsResult.SkuDetails);
                }
                else
                {
                    Log.Warn("QuerySkuDetails for INAPP skuDetailsResult = " +
                             skuDetailsResult.Result.ToDebugString());
                }

                skuDetailsResult = await _service.QuerySkuDetails(skus, "subs").ConfigureAwait(false);
                if (skuDetailsResult.Result.IsOk())
                {
                    results.AddRange(skuDetailsResult.SkuDetails);
                }
                else
                {
                    Log.Warn("QuerySkuDetails for SUBS skuDetailsResult = " + skuDetailsResult.Result.ToDebugString());
                }
            }
            catch (Exception exception)
            {
                Log.Error("Request QuerySkuDetails failed.", exception);
                throw new BillingException("Request QuerySkuDetails failed.", exception);
            }

            Log.Debug($"QuerySkuDetails results count: {results.Count}");
            foreach (var result in results)
            {
                _skuDetailsInventory[result.Sku] = result;
            }

            return results;
        }
    }
}
