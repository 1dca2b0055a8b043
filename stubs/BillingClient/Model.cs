// Stand-in for the Google Play Billing client's result, product, purchase and parameter types.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Runtime;

namespace Android.BillingClient.Api
{
    public enum BillingResponseCode
    {
        ServiceTimeout = -3,
        FeatureNotSupported = -2,
        ServiceDisconnected = -1,
        Ok = 0,
        UserCancelled = 1,
        ServiceUnavailable = 2,
        BillingUnavailable = 3,
        ItemUnavailable = 4,
        DeveloperError = 5,
        Error = 6,
        ItemAlreadyOwned = 7,
        ItemNotOwned = 8,
        NetworkError = 12,
    }

    public enum PurchaseState
    {
        UnspecifiedState = 0,
        Purchased = 1,
        Pending = 2,
    }

    [Register("com/android/billingclient/api/BillingResult", DoNotGenerateAcw = true)]
    public sealed class BillingResult : Java.Lang.Object
    {
        internal BillingResult(BillingResponseCode responseCode, string debugMessage = "")
        {
            ResponseCode = responseCode;
            DebugMessage = debugMessage;
        }

        public BillingResponseCode ResponseCode { get; }
        public string DebugMessage { get; }
        public override string ToString() => "Response Code: " + ResponseCode + ", Debug Message: " + DebugMessage;
    }

    [Register("com/android/billingclient/api/ProductDetails", DoNotGenerateAcw = true)]
    public sealed class ProductDetails : Java.Lang.Object
    {
        readonly OneTimePurchaseOfferDetails oneTimeOffer;
        readonly IList<SubscriptionOfferDetails> subscriptionOffers;

        internal ProductDetails(string productId, string productType, OneTimePurchaseOfferDetails oneTimeOffer, IList<SubscriptionOfferDetails> subscriptionOffers)
        {
            ProductId = productId;
            ProductType = productType;
            this.oneTimeOffer = oneTimeOffer;
            this.subscriptionOffers = subscriptionOffers;
        }

        public string ProductId { get; }
        public string ProductType { get; }
        /// <summary>
        /// Title and Name repeat the product id and Description is empty here, whereas the real
        /// class gives the texts of the store listing.
        /// </summary>
        public string Title => ProductId;
        public string Name => ProductId;
        public string Description => "";
        public OneTimePurchaseOfferDetails GetOneTimePurchaseOfferDetails() => oneTimeOffer;
        public IList<SubscriptionOfferDetails> GetSubscriptionOfferDetails() => subscriptionOffers;

        public static class RecurrenceMode
        {
            public const int InfiniteRecurring = 1;
            public const int FiniteRecurring = 2;
            public const int NonRecurring = 3;
        }

        public sealed class OneTimePurchaseOfferDetails : Java.Lang.Object
        {
            internal OneTimePurchaseOfferDetails(string formattedPrice, long priceAmountMicros, string priceCurrencyCode)
            {
                FormattedPrice = formattedPrice;
                PriceAmountMicros = priceAmountMicros;
                PriceCurrencyCode = priceCurrencyCode;
            }

            public string FormattedPrice { get; }
            public long PriceAmountMicros { get; }
            public string PriceCurrencyCode { get; }
        }

        public sealed class SubscriptionOfferDetails : Java.Lang.Object
        {
            internal SubscriptionOfferDetails(string basePlanId, string offerToken, PricingPhases pricingPhases)
            {
                BasePlanId = basePlanId;
                OfferToken = offerToken;
                PricingPhases = pricingPhases;
            }

            public string BasePlanId { get; }
            public string OfferId => null;
            public string OfferToken { get; }
            public PricingPhases PricingPhases { get; }
        }

        public sealed class PricingPhases : Java.Lang.Object
        {
            internal PricingPhases(IList<PricingPhase> pricingPhaseList) { PricingPhaseList = pricingPhaseList; }
            public IList<PricingPhase> PricingPhaseList { get; }
        }

        public sealed class PricingPhase : Java.Lang.Object
        {
            internal PricingPhase(string billingPeriod, string formattedPrice, long priceAmountMicros, string priceCurrencyCode, int recurrenceMode, int billingCycleCount)
            {
                BillingPeriod = billingPeriod;
                FormattedPrice = formattedPrice;
                PriceAmountMicros = priceAmountMicros;
                PriceCurrencyCode = priceCurrencyCode;
                RecurrenceMode = recurrenceMode;
                BillingCycleCount = billingCycleCount;
            }

            public string BillingPeriod { get; }
            public string FormattedPrice { get; }
            public long PriceAmountMicros { get; }
            public string PriceCurrencyCode { get; }
            public int RecurrenceMode { get; }
            public int BillingCycleCount { get; }
        }
    }

    [Register("com/android/billingclient/api/SkuDetails", DoNotGenerateAcw = true)]
    public sealed class SkuDetails : Java.Lang.Object
    {
        internal SkuDetails(ProductDetails product)
        {
            Product = product;
            var offer = product.GetOneTimePurchaseOfferDetails();
            var phase = product.GetSubscriptionOfferDetails()?.FirstOrDefault()?.PricingPhases.PricingPhaseList.FirstOrDefault();
            Price = offer?.FormattedPrice ?? phase?.FormattedPrice;
            PriceCurrencyCode = offer?.PriceCurrencyCode ?? phase?.PriceCurrencyCode;
            SubscriptionPeriod = phase?.BillingPeriod ?? "";
        }

        internal ProductDetails Product { get; }
        public string Sku => Product.ProductId;
        public string Type => Product.ProductType;
        public string Price { get; }
        public string PriceCurrencyCode { get; }
        public string SubscriptionPeriod { get; }
        /// <summary>
        /// Only these four fields; the real SkuDetails keeps the full JSON sent by the Play Store,
        /// with title, description and more.
        /// </summary>
        public string OriginalJson => "{\"productId\":\"" + Sku + "\",\"type\":\"" + Type + "\",\"price\":\"" + Price + "\",\"price_currency_code\":\"" + PriceCurrencyCode + "\"}";
    }

    [Register("com/android/billingclient/api/AccountIdentifiers", DoNotGenerateAcw = true)]
    public sealed class AccountIdentifiers : Java.Lang.Object
    {
        internal AccountIdentifiers(string obfuscatedAccountId) { ObfuscatedAccountId = obfuscatedAccountId; }
        public string ObfuscatedAccountId { get; }
    }

    [Register("com/android/billingclient/api/Purchase", DoNotGenerateAcw = true)]
    public sealed class Purchase : Java.Lang.Object
    {
        internal Purchase(string orderId, string packageName, ProductDetails product, string purchaseToken, long purchaseTime, string obfuscatedAccountId)
        {
            OrderId = orderId;
            PackageName = packageName;
            ProductType = product.ProductType;
            Products = new List<string> { product.ProductId };
            PurchaseToken = purchaseToken;
            PurchaseTime = purchaseTime;
            AccountIdentifiers = new AccountIdentifiers(obfuscatedAccountId);
            // Every subscription counts as renewing here; the real value turns false once the
            // buyer cancels.
            IsAutoRenewing = product.ProductType == BillingClient.SkuType.Subs;
        }

        internal string ProductType { get; }
        public string OrderId { get; }
        public string PackageName { get; }
        public IList<string> Products { get; }
        public IList<string> Skus => Products;
        public string PurchaseToken { get; }
        public long PurchaseTime { get; }
        /// <summary>
        /// Always Purchased in this stub, since no flow here ends pending; the real library can
        /// report Pending for purchases still awaiting payment.
        /// </summary>
        public PurchaseState PurchaseState => PurchaseState.Purchased;
        public bool IsAcknowledged { get; internal set; }
        public bool IsAutoRenewing { get; }
        public AccountIdentifiers AccountIdentifiers { get; }
        /// <summary>The stand-in store has no signing key, so purchases carry no signature.</summary>
        public string Signature => "";
        public string OriginalJson => "{\"orderId\":\"" + OrderId + "\",\"packageName\":\"" + PackageName + "\",\"productId\":\"" + Products[0]
            + "\",\"purchaseTime\":" + PurchaseTime + ",\"purchaseState\":0,\"purchaseToken\":\"" + PurchaseToken
            + "\",\"acknowledged\":" + (IsAcknowledged ? "true" : "false") + "}";
    }

    public sealed class QueryProductDetailsResult
    {
        internal QueryProductDetailsResult(BillingResult result, IList<ProductDetails> productDetails) { Result = result; ProductDetails = productDetails; }
        public BillingResult Result { get; }
        public IList<ProductDetails> ProductDetails { get; }
    }

    public sealed class QuerySkuDetailsResult
    {
        internal QuerySkuDetailsResult(BillingResult result, IList<SkuDetails> skuDetails) { Result = result; SkuDetails = skuDetails; }
        public BillingResult Result { get; }
        public IList<SkuDetails> SkuDetails { get; }
    }

    public sealed class QueryPurchasesResult
    {
        internal QueryPurchasesResult(BillingResult result, IList<Purchase> purchases) { Result = result; Purchases = purchases; }
        public BillingResult Result { get; }
        public IList<Purchase> Purchases { get; }
    }

    public sealed class ConsumeResult
    {
        internal ConsumeResult(BillingResult billingResult, string purchaseToken) { BillingResult = billingResult; PurchaseToken = purchaseToken; }
        public BillingResult BillingResult { get; }
        public string PurchaseToken { get; }
    }
}
