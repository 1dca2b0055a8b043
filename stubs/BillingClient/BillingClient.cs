// Stand-in for the Google Play Billing client and the Play Store behind it. The store sells only
// what a test puts in its catalog, and a billing flow ends unpaid (the buyer cancels) unless a
// test's own call has marked that product paid; a paid flow gives a purchase that the store then
// holds until it is consumed. Callbacks come on the main looper, as on a device.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;

namespace Android.BillingClient.Api
{
    public interface IBillingClientStateListener : IJavaObject
    {
        void OnBillingServiceDisconnected();
        void OnBillingSetupFinished(BillingResult billingResult);
    }

    public interface IPurchasesUpdatedListener : IJavaObject
    {
        void OnPurchasesUpdated(BillingResult billingResult, IList<Purchase> purchases);
    }

    /// <summary>The stand-in's Play Store. Only a test's own calls fill the catalog or mark a product paid.</summary>
    public static class PlayStore
    {
        static readonly Dictionary<string, ProductDetails> catalog = new Dictionary<string, ProductDetails>();
        static readonly HashSet<string> paid = new HashSet<string>();
        static readonly List<Purchase> owned = new List<Purchase>();
        static int orders;

        /// <summary>Lists a product; a subscription gets one base plan billed every month.</summary>
        public static void AddProduct(string productId, string productType, string formattedPrice, long priceAmountMicros, string priceCurrencyCode)
        {
            var product = productType == BillingClient.SkuType.Subs
                ? new ProductDetails(productId, productType, null, new List<ProductDetails.SubscriptionOfferDetails> {
                    new ProductDetails.SubscriptionOfferDetails("monthly", Guid.NewGuid().ToString("N"), new ProductDetails.PricingPhases(new List<ProductDetails.PricingPhase> {
                        new ProductDetails.PricingPhase("P1M", formattedPrice, priceAmountMicros, priceCurrencyCode, ProductDetails.RecurrenceMode.InfiniteRecurring, 0),
                    })),
                })
                : new ProductDetails(productId, productType, new ProductDetails.OneTimePurchaseOfferDetails(formattedPrice, priceAmountMicros, priceCurrencyCode), null);
            lock (catalog) catalog[productId] = product;
        }

        /// <summary>Lets the next billing flow for the product be paid.</summary>
        public static void SetPaid(string productId)
        {
            lock (catalog) paid.Add(productId);
        }

        internal static ProductDetails Find(string productId, string productType)
        {
            lock (catalog) return catalog.TryGetValue(productId, out var product) && product.ProductType == productType ? product : null;
        }

        internal static (BillingResponseCode Code, Purchase Purchase) Buy(ProductDetails product, string obfuscatedAccountId, string packageName)
        {
            lock (catalog) {
                if (owned.Any(p => p.Products.Contains(product.ProductId)))
                    return (BillingResponseCode.ItemAlreadyOwned, null);
                if (!paid.Remove(product.ProductId))
                    return (BillingResponseCode.UserCancelled, null);
                var purchase = new Purchase("GPA.0000-" + Interlocked.Increment(ref orders), packageName, product,
                    Guid.NewGuid().ToString("N"), DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), obfuscatedAccountId);
                owned.Add(purchase);
                return (BillingResponseCode.Ok, purchase);
            }
        }

        internal static IList<Purchase> Owned(string productType)
        {
            lock (catalog) return owned.Where(p => p.ProductType == productType).ToList();
        }

        internal static Purchase Owned(string purchaseToken, bool remove)
        {
            lock (catalog) {
                var purchase = owned.FirstOrDefault(p => p.PurchaseToken == purchaseToken);
                if (remove && purchase != null)
                    owned.Remove(purchase);
                return purchase;
            }
        }
    }

    [Register("com/android/billingclient/api/BillingClient", DoNotGenerateAcw = true)]
    public class BillingClient : Java.Lang.Object
    {
        public static class SkuType
        {
            public const string Inapp = "inapp";
            public const string Subs = "subs";
        }

        public static class FeatureType
        {
            public const string Subscriptions = "subscriptions";
            public const string ProductDetails = "fff";
        }

        readonly Context context;
        readonly IPurchasesUpdatedListener listener;
        readonly Handler main = new Handler(Looper.MainLooper);

        BillingClient(Context context, IPurchasesUpdatedListener listener)
        {
            this.context = context;
            this.listener = listener;
        }

        public static Builder NewBuilder(Context context) => new Builder(context);

        public bool IsReady { get; private set; }

        public void StartConnection(IBillingClientStateListener listener)
        {
            // Setup always succeeds on the next main-looper turn here, while the real client can
            // report errors such as an unavailable billing service.
            main.Post(() => {
                IsReady = true;
                listener.OnBillingSetupFinished(new BillingResult(BillingResponseCode.Ok));
            });
        }

        public void EndConnection() => IsReady = false;

        BillingResult NotReady => new BillingResult(BillingResponseCode.ServiceDisconnected, "Service is not connected.");

        public BillingResult IsFeatureSupported(string feature)
        {
            if (!IsReady)
                return NotReady;
            // Only these two features answer Ok in this stub; the real client answers each feature
            // by what the device's Play Store supports.
            return feature == FeatureType.Subscriptions || feature == FeatureType.ProductDetails
                ? new BillingResult(BillingResponseCode.Ok)
                : new BillingResult(BillingResponseCode.FeatureNotSupported);
        }

        public Task<QueryProductDetailsResult> QueryProductDetailsAsync(QueryProductDetailsParams @params)
        {
            if (!IsReady)
                return Task.FromResult(new QueryProductDetailsResult(NotReady, new List<ProductDetails>()));
            var found = @params.ProductList.Select(p => PlayStore.Find(p.ProductId, p.ProductType)).Where(p => p != null).ToList();
            return Task.FromResult(new QueryProductDetailsResult(new BillingResult(BillingResponseCode.Ok), found));
        }

        public Task<QuerySkuDetailsResult> QuerySkuDetailsAsync(SkuDetailsParams @params)
        {
            if (!IsReady)
                return Task.FromResult(new QuerySkuDetailsResult(NotReady, new List<SkuDetails>()));
            var found = @params.Skus.Select(s => PlayStore.Find(s, @params.Type)).Where(p => p != null).Select(p => new SkuDetails(p)).ToList();
            return Task.FromResult(new QuerySkuDetailsResult(new BillingResult(BillingResponseCode.Ok), found));
        }

        public BillingResult LaunchBillingFlow(Activity activity, BillingFlowParams @params)
        {
            if (!IsReady)
                return NotReady;
            var product = @params.SkuDetails?.Product ?? @params.ProductDetailsParamsList?.FirstOrDefault()?.ProductDetails;
            if (product == null)
                return new BillingResult(BillingResponseCode.DeveloperError, "No product to buy.");
            main.Post(() => {
                var (code, purchase) = PlayStore.Buy(product, @params.ObfuscatedAccountId, context.PackageName);
                listener?.OnPurchasesUpdated(new BillingResult(code), purchase == null ? null : new List<Purchase> { purchase });
            });
            return new BillingResult(BillingResponseCode.Ok);
        }

        public Task<ConsumeResult> ConsumeAsync(ConsumeParams @params)
        {
            if (!IsReady)
                return Task.FromResult(new ConsumeResult(NotReady, @params.PurchaseToken));
            var purchase = PlayStore.Owned(@params.PurchaseToken, true);
            return Task.FromResult(new ConsumeResult(new BillingResult(purchase == null ? BillingResponseCode.ItemNotOwned : BillingResponseCode.Ok), @params.PurchaseToken));
        }

        public Task<BillingResult> AcknowledgePurchaseAsync(AcknowledgePurchaseParams @params)
        {
            if (!IsReady)
                return Task.FromResult(NotReady);
            var purchase = PlayStore.Owned(@params.PurchaseToken, false);
            if (purchase != null)
                purchase.IsAcknowledged = true;
            return Task.FromResult(new BillingResult(purchase == null ? BillingResponseCode.ItemNotOwned : BillingResponseCode.Ok));
        }

        public Task<QueryPurchasesResult> QueryPurchasesAsync(QueryPurchasesParams @params)
        {
            if (!IsReady)
                return Task.FromResult(new QueryPurchasesResult(NotReady, new List<Purchase>()));
            return Task.FromResult(new QueryPurchasesResult(new BillingResult(BillingResponseCode.Ok), PlayStore.Owned(@params.ProductType)));
        }

        public sealed class Builder : Java.Lang.Object
        {
            readonly Context context;
            IPurchasesUpdatedListener listener;

            internal Builder(Context context) { this.context = context; }

            public Builder SetListener(IPurchasesUpdatedListener listener) { this.listener = listener; return this; }
            /// <summary>
            /// Does nothing here; in the real library Build throws IllegalArgumentException unless
            /// pending purchases were enabled and a listener was set, while this Build also accepts
            /// a null listener.
            /// </summary>
            public Builder EnablePendingPurchases() => this;
            public BillingClient Build() => new BillingClient(context, listener);
        }
    }
}
