/*
 * Exposes billing operations as awaitable methods over a BillingClientConnection created from the
 * activity. Each operation first awaits the connection's adapter, so a call made while
 * disconnected triggers a reconnect. A failed connection surfaces as a faulted task from that
 * call. Initialize probes the connected client and records the supported features in Capabilities,
 * which IsProductDetailsFeatureSupported reads; until Initialize runs, Capabilities holds the
 * enum's default value. Dispose forwards once to the connection, after which operations fault with
 * ObjectDisposedException.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.BillingClient.Api;
using InAppPurchases.GooglePlay.Adapters;
using InAppPurchases.GooglePlay.Extension;
using InAppPurchases.GooglePlay.MetronomeEvents;
using Melretix.Metronome.Abstractions;
using XLog;

namespace InAppPurchases.GooglePlay
{
    class BillingService : IDisposable
    {
        private static readonly Logger Log = LogManager.Default.GetLogger(nameof(BillingService));

        public BillingService(Activity activity)
        {
            _billingClientConnection = new BillingClientConnection(activity);
        }

        public BillingServiceCapabilities Capabilities { get; private set; }
        /// <summary>
        /// Meaningful only after Initialize has filled Capabilities; before that it reflects the
        /// default value.
        /// </summary>
        public bool IsProductDetailsFeatureSupported => Capabilities.HasFlag(BillingServiceCapabilities.ProductDetails);

        public async Task<BillingServiceCapabilities> Initialize()
        {
            Log.Debug("BillingService: initialization...");

            // Reset first so that a repeated call which fails to connect returns None instead of
            // the flags from an earlier run.
            Capabilities = BillingServiceCapabilities.None;

            BillingClientAdapter client;
            try
            {
                // Unlike the other methods, this await does not use ConfigureAwait(false), so the
                // rest of Initialize resumes on the caller's captured context when there is one.
                client = await GetClient();
            }
            catch (Exception e)
            {
                // Any connection failure is logged and ends initialization with None, including
                // ObjectDisposedException after disposal, because GetClient is called inside the
                // try. The initialized event is not published in that case.
                Log.Error($"Failed to initialize BillingService connection. {e.Message}", e);
                return Capabilities;
            }

            // In-app support is checked through the adapter extension; the two feature checks
            // below run regardless of its result.
            if (client.IsReadyAndInAppsSupported())
            {
                Capabilities |= BillingServiceCapabilities.InApps;
            }
            else
            {
                Log.Error($"Billing is not supported for type '{(global::Android.BillingClient.Api.BillingClient.SkuType.Inapp)}'.");
            }

            CheckForFeature(global::Android.BillingClient.Api.BillingClient.FeatureType.Subscriptions, BillingServiceCapabilities.Subscriptions);
            CheckForFeature(global::Android.BillingClient.Api.BillingClient.FeatureType.ProductDetails, BillingServiceCapabilities.ProductDetails);

            // Example: in-app and subscriptions supported but product details not gives InApps |
            // Subscriptions, and IsProductDetailsFeatureSupported then returns false.
            MetronomeManager.Publish(new BillingServiceInitialized(Capabilities));

            return Capabilities;

            // Local function that captures the connected client. Each supported feature adds its
            // flag to Capabilities, and each unsupported one only logs the billing result.
            void CheckForFeature(string feature, BillingServiceCapabilities capability)
            {
                var billingResult = client.IsFeatureSupported(feature);
                if (billingResult.IsOk())
                {
                    Capabilities |= capability;
                }
                else
                {
                    Log.Warn($"Billing is not supported for feature {feature}. {billingResult.ToDebugString()}");
                }
            }
        }

        public async Task<BillingResult> AcknowledgePurchase(string purchaseToken)
        {
            Log.Info($"{nameof(AcknowledgePurchase)}({purchaseToken})");

            // The inner await gets the adapter and the outer one awaits the operation itself.
            // ConfigureAwait(false) on both lets continuations run on any thread. The consume and
            // query methods below follow the same pattern.
            var billingResult = await (await GetClient().ConfigureAwait(false))
                                      .AcknowledgePurchase(purchaseToken)
                                      .ConfigureAwait(false);

            return billingResult;
        }

        public async Task<ConsumeResult> ConsumePurchase(string purchaseToken)
        {
            Log.Info($"{nameof(ConsumePurchase)}({purchaseToken})");

            var consumeResult = await (await GetClient().ConfigureAwait(false))
                                      .ConsumePurchase(purchaseToken)
                                      .ConfigureAwait(false);

            return consumeResult;
        }

        public async Task<BillingClientResult> QueryPurchases(string productType)
        {
            Log.Info($"{nameof(QueryPurchases)}({productType})");

            var billingClientResult = await (await GetClient().ConfigureAwait(false))
                                            .QueryPurchases(productType)
                                            .ConfigureAwait(false);

            return billingClientResult;
        }

        public async Task<BillingClientResult> PurchaseProductAsync(ProductDetails productDetails, string obfuscatedAccountId)
        {
            Log.Info($"{nameof(PurchaseProductAsync)}({productDetails}) productId = {productDetails.ProductId}");

            var client = await GetClient().ConfigureAwait(false);

            BillingClientResult billingClientResult;
            // Only products whose type equals the subscription type take the subscription path;
            // every other type, in-app included, goes through the in-app purchase.
            if (productDetails.ProductType == global::Android.BillingClient.Api.BillingClient.SkuType.Subs)
            {
                billingClientResult = await client.PurchaseSubscriptionProduct(productDetails, obfuscatedAccountId).ConfigureAwait(false);
            }
            else
            {
                billingClientResult = await client.PurchaseInAppProduct(productDetails, obfuscatedAccountId).ConfigureAwait(false);
            }

            return billingClientResult;
        }

        public async Task<QueryProductDetailsResult> QueryProductDetails(IList<QueryProductDetailsParams.Product> productsList)
        {
            Log.Info($"{nameof(QueryProductDetails)}({productsList})");

            var queryProductDetailsResult = await (await GetClient().ConfigureAwait(false))
                                                  .QueryProductDetails(productsList)
                                                  .ConfigureAwait(false);

            return queryProductDetailsResult;
        }

        [Obsolete("Use only for fallback QuerySkuDetails in BillingClient v4.0")]
        public async Task<QuerySkuDetailsResult> QuerySkuDetails(IList<string> skuList, string skuType)
        {
            Log.Info($"{nameof(QuerySkuDetails)}({skuType})");

            var querySkuDetailsResult = await (await GetClient().ConfigureAwait(false))
                                              .QuerySkuDetails(skuList, skuType)
                                              .ConfigureAwait(false);

            return querySkuDetailsResult;
        }

        [Obsolete("Use only for fallback QuerySkuDetails in BillingClient v4.0")]
        public async Task<BillingClientResult> LaunchBillingFlow(SkuDetails skuDetails, string obfuscatedAccountId)
        {
            Log.Info($"{nameof(LaunchBillingFlow)}({skuDetails}) sku = {skuDetails.Sku}");

            var client = await GetClient().ConfigureAwait(false);

            // Published after the client is obtained and before the flow is launched, so a
            // connection failure produces no event.
            MetronomeManager.Publish(new BillingServiceLaunchBillingFlow(skuDetails, obfuscatedAccountId));

            var billingResult = await client.LaunchBillingFlow(skuDetails, obfuscatedAccountId).ConfigureAwait(false);

            return billingResult;
        }

        bool _disposed;

        public void Dispose()
        {
            // Repeated calls return here, so the connection is disposed at most once from this
            // service.
            if (_disposed)
            {
                return;
            }

            _disposed = true;

            _billingClientConnection.Dispose();
        }

        readonly BillingClientConnection _billingClientConnection;

        /// <summary>
        /// An ObjectDisposedException thrown synchronously by the connection is captured by each
        /// async caller and returned as a faulted task. In Initialize it is caught by the try block
        /// instead.
        /// </summary>
        Task<BillingClientAdapter> GetClient()
        {
            return _billingClientConnection.GetClient();
        }
    }
}
