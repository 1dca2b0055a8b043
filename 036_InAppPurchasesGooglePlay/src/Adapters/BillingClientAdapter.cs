/*
 * Wraps a Play Billing client and a shared purchase listener behind task-returning calls for
 * consuming, acknowledging, querying and buying products. The consume, acknowledge and query calls
 * build a params object from their input and hand it straight to the client's async method. The
 * purchase calls check the product type, build flow params with an optional account id and publish
 * a Metronome event. They then share one launch path that attaches a handler to the listener's
 * PurchaseUpdated event and turns the callback into a task. Two obsolete members repeat that
 * pattern for the older SkuDetails types.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.BillingClient.Api;
using InAppPurchases.GooglePlay.Extension;
using InAppPurchases.GooglePlay.MetronomeEvents;
using Melretix.Metronome.Abstractions;

namespace InAppPurchases.GooglePlay.Adapters
{
    using Purchase = global::Android.BillingClient.Api.Purchase;

    internal class BillingClientAdapter
    {
        private readonly Activity _activity;
        private readonly BillingClient _billingClient;
        /// <summary>
        /// Shared source of purchase updates: each launched flow attaches its own handler here and
        /// detaches it once that flow's result is known.
        /// </summary>
        private readonly PurchaseUpdatedListener _purchaseUpdatedListener;

        public BillingClientAdapter(Activity activity, BillingClient billingClient, PurchaseUpdatedListener purchaseUpdatedListener)
        {
            _activity = activity;
            _billingClient = billingClient;
            _purchaseUpdatedListener = purchaseUpdatedListener;
        }

        public Task<ConsumeResult> ConsumePurchase(string purchaseToken)
        {
            ConsumeParams consumeParams = ConsumeParams.NewBuilder()
                .SetPurchaseToken(purchaseToken)
                .Build();

            return _billingClient.ConsumeAsync(consumeParams);
        }

        public Task<BillingResult> AcknowledgePurchase(string purchaseToken)
        {
            AcknowledgePurchaseParams acknowledgePurchaseParams = AcknowledgePurchaseParams.NewBuilder()
                .SetPurchaseToken(purchaseToken)
                .Build();
            return _billingClient.AcknowledgePurchaseAsync(acknowledgePurchaseParams);
        }

        public Task<QueryProductDetailsResult> QueryProductDetails(
            IList<QueryProductDetailsParams.Product> productsList)
        {
            QueryProductDetailsParams queryProductDetailsParams = QueryProductDetailsParams.NewBuilder()
                .SetProductList(productsList)
                .Build();
            return _billingClient.QueryProductDetailsAsync(queryProductDetailsParams);
        }

        public Task<BillingClientResult> PurchaseInAppProduct(ProductDetails productDetails, string obfuscatedAccountId)
        {
            // Only one-time products are accepted here; subscriptions go through
            // PurchaseSubscriptionProduct, which also supplies an offer token.
            if (productDetails.ProductType != BillingClient.SkuType.Inapp)
                throw new ArgumentException("ProductType must be 'INAPP' for the given productDetails.", nameof(productDetails));

            BillingFlowParams.ProductDetailsParams productDetailsParams = BillingFlowParams.ProductDetailsParams
                .NewBuilder()
                .SetProductDetails(productDetails)
                .Build();

            // Each flow carries exactly one product, which is why completion can be matched
            // against a single product id later.
            BillingFlowParams.Builder builder = BillingFlowParams.NewBuilder().SetProductDetailsParamsList(
                new List<BillingFlowParams.ProductDetailsParams>
                {
                    productDetailsParams
                });

            // A null, empty or whitespace-only id is left off the flow params rather than sent as
            // is.
            if (!string.IsNullOrWhiteSpace(obfuscatedAccountId))
            {
                builder.SetObfuscatedAccountId(obfuscatedAccountId);
            }

            // Published before the launch, so the attempt is recorded even when LaunchBillingFlow
            // fails immediately.
            MetronomeManager.Publish(new BillingServicePurchaseProductCalled(productDetails, productDetails.GetOneTimePurchaseOfferDetails(), obfuscatedAccountId));

            return LaunchBillingFlow(productDetails.ProductId, builder.Build());
        }

        public Task<BillingClientResult> PurchaseSubscriptionProduct(ProductDetails productDetails, string obfuscatedAccountId)
        {
            if (productDetails.ProductType != BillingClient.SkuType.Subs)
                throw new ArgumentException("ProductType must be 'SUBS' for the given productDetails.", nameof(productDetails));

            // The first subscription offer is always used; an empty offer list throws here, before
            // any event is published or flow launched.
            ProductDetails.SubscriptionOfferDetails offerDetails = productDetails.GetSubscriptionOfferDetails()[0];

            BillingFlowParams.ProductDetailsParams productDetailsParams = BillingFlowParams.ProductDetailsParams
                .NewBuilder()
                .SetProductDetails(productDetails)
                .SetOfferToken(offerDetails.OfferToken)
                .Build();

            BillingFlowParams.Builder builder =
                BillingFlowParams.NewBuilder()
                    .SetProductDetailsParamsList(
                        new List<BillingFlowParams.ProductDetailsParams> {productDetailsParams});

            if (!string.IsNullOrWhiteSpace(obfuscatedAccountId))
            {
                builder.SetObfuscatedAccountId(obfuscatedAccountId);
            }

            // Unlike the in-app path, the event carries the chosen subscription offer rather than
            // the one-time offer details.
            MetronomeManager.Publish(new BillingServicePurchaseProductCalled(productDetails, offerDetails, obfuscatedAccountId));

            return LaunchBillingFlow(productDetails.ProductId, builder.Build());
        }

        private Task<BillingClientResult> LaunchBillingFlow(string productId,
            BillingFlowParams billingFlowParams)
        {
            // The task completes from one of two places: an immediate launch failure below, or a
            // later listener callback.
            TaskCompletionSource<BillingClientResult> tcs = new TaskCompletionSource<BillingClientResult>();

            // Runs for every update the shared listener raises while attached, including updates
            // caused by other flows, so it must decide whether the update belongs to this flow.
            void CompletePurchaseFlowCallback(BillingClientResult billingFlowResult)
            {
                // One event is published per purchase, so an update holding two purchases yields
                // two events.
                if (billingFlowResult.PurchaseList.Count > 0)
                {
                    foreach (Purchase purchase in billingFlowResult.PurchaseList)
                    {
                        MetronomeManager.Publish(new BillingServicePurchaseUpdated(purchase, billingFlowResult.BillingResult));
                    }
                }
                else
                {
                    // With no purchases to report, a single event with a null purchase carries the
                    // requested product id instead.
                    MetronomeManager.Publish(new BillingServicePurchaseUpdated(null, billingFlowResult.BillingResult) { product_id = productId });
                }

                // Any non-OK update, such as a user cancellation, ends this flow whichever product
                // it concerns, and the handler detaches so later updates are ignored.
                if (!billingFlowResult.BillingResult.IsOk())
                {
                    _purchaseUpdatedListener.PurchaseUpdated -= CompletePurchaseFlowCallback;
                    // TrySetResult leaves an already completed task untouched instead of throwing.
                    tcs.TrySetResult(billingFlowResult);
                }
                else if (billingFlowResult.PurchaseList.Any(purchase => purchase.Products.Contains(productId)))
                {
                    // An OK update ends the flow only when one of its purchases lists this product
                    // id; OK updates for other products leave the handler attached and the task
                    // pending.
                    _purchaseUpdatedListener.PurchaseUpdated -= CompletePurchaseFlowCallback;
                    tcs.TrySetResult(billingFlowResult);
                }
            }

            // The handler is attached before launching, so an update raised during the launch call
            // is still seen.
            _purchaseUpdatedListener.PurchaseUpdated += CompletePurchaseFlowCallback;

            BillingResult billingResult = _billingClient.LaunchBillingFlow(_activity, billingFlowParams);
            // A failed launch completes the task at once; the null list becomes an empty
            // PurchaseList inside BillingClientResult.
            if (!billingResult.IsOk())
            {
                tcs.SetResult(new BillingClientResult(billingResult, null));
            }

            return tcs.Task;
        }

        [Obsolete("Use only for fallback SkuDetails in BillingClient v4.0")]
        public Task<QuerySkuDetailsResult> QuerySkuDetails(IList<string> skuList, string skuType)
        {
            // Same builder pattern as QueryProductDetails, but keyed by a list of sku strings plus
            // one sku type.
            SkuDetailsParams skuDetailsParams = SkuDetailsParams.NewBuilder()
                .SetSkusList(skuList)
                .SetType(skuType)
                .Build();

            return _billingClient.QuerySkuDetailsAsync(skuDetailsParams);
        }

        [Obsolete("Use only for fallback LaunchBillingFlow in BillingClient v4.0")]
        public Task<BillingClientResult> LaunchBillingFlow(SkuDetails skuDetails, string obfuscatedAccountId)
        {
            // Here the whole SkuDetails object is passed, with no product type check and no offer
            // token.
            BillingFlowParams.Builder builder = BillingFlowParams.NewBuilder()
                .SetSkuDetails(skuDetails);
            if (!string.IsNullOrWhiteSpace(obfuscatedAccountId))
            {
                builder = builder.SetObfuscatedAccountId(obfuscatedAccountId);
            }
            BillingFlowParams billingFlowParams = builder.Build();

            TaskCompletionSource<BillingClientResult> tcs = new TaskCompletionSource<BillingClientResult>();

            // Attached before the launch for the same reason as in the product-details path.
            _purchaseUpdatedListener.PurchaseUpdated += CompleteFlow;

            // The launch result is not inspected here, so this task completes only through the
            // listener callback.
            _billingClient.LaunchBillingFlow(_activity, billingFlowParams);
            return tcs.Task;

            // Mirrors the product-details callback but matches on the purchase's Skus instead of
            // Products.
            void CompleteFlow(BillingClientResult billingFlowResult)
            {
                if (billingFlowResult.PurchaseList.Count > 0)
                {
                    foreach (Purchase purchase in billingFlowResult.PurchaseList)
                    {
                        MetronomeManager.Publish(new BillingServicePurchaseUpdated(purchase, billingFlowResult.BillingResult));
                    }
                }
                else
                {
                    // The empty-list event is tagged with the sku rather than a product id.
                    MetronomeManager.Publish(new BillingServicePurchaseUpdated(null, billingFlowResult.BillingResult) { sku = skuDetails.Sku });
                }

                if (!billingFlowResult.BillingResult.IsOk())
                {
                    // A non-OK update ends the flow and detaches the handler, as in the
                    // product-details path.
                    _purchaseUpdatedListener.PurchaseUpdated -= CompleteFlow;
                    tcs.TrySetResult(billingFlowResult);
                }
                else if (billingFlowResult.PurchaseList.Any(purchase => purchase.Skus.Contains(skuDetails.Sku)))
                {
                    // An OK update ends the flow only once a purchase lists the requested sku.
                    _purchaseUpdatedListener.PurchaseUpdated -= CompleteFlow;
                    tcs.TrySetResult(billingFlowResult);
                }
            }
        }

        public bool IsReadyAndInAppsSupported()
        {
            // Only the client's readiness flag is read; no feature query is made.
            return _billingClient.IsReady;
        }

        public BillingResult IsFeatureSupported(string feature)
        {
            return _billingClient.IsFeatureSupported(feature);
        }

        public async Task<BillingClientResult> QueryPurchases(string productType)
        {
            QueryPurchasesParams queryPurchasesParams = QueryPurchasesParams.NewBuilder().SetProductType(productType).Build();
            // ConfigureAwait(false) lets the rest of this method run without returning to the
            // caller's context.
            QueryPurchasesResult queryPurchasesResult = await _billingClient.QueryPurchasesAsync(queryPurchasesParams).ConfigureAwait(false);

            // Repackages the query result into the same shape the purchase flows return.
            return new BillingClientResult(queryPurchasesResult.Result, queryPurchasesResult.Purchases);
        }
    }
}
