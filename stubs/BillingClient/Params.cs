// Stand-in for the Google Play Billing client's parameter objects and their builders.
using System.Collections.Generic;
using Android.Runtime;

namespace Android.BillingClient.Api
{
    [Register("com/android/billingclient/api/QueryProductDetailsParams", DoNotGenerateAcw = true)]
    public sealed class QueryProductDetailsParams : Java.Lang.Object
    {
        internal IList<Product> ProductList;
        public static Builder NewBuilder() => new Builder();

        public sealed class Builder : Java.Lang.Object
        {
            readonly QueryProductDetailsParams value = new QueryProductDetailsParams();
            public Builder SetProductList(IList<Product> productList) { value.ProductList = productList; return this; }
            /// <summary>
            /// Build hands back the same object each time and checks nothing, so later setter calls
            /// change params already built; the real builders make a new object and throw
            /// IllegalArgumentException on a missing or empty product list.
            /// </summary>
            public QueryProductDetailsParams Build() => value;
        }

        public sealed class Product : Java.Lang.Object
        {
            internal string ProductId;
            internal string ProductType;
            public static Builder NewBuilder() => new Builder();

            public sealed class Builder : Java.Lang.Object
            {
                readonly Product value = new Product();
                public Builder SetProductId(string productId) { value.ProductId = productId; return this; }
                public Builder SetProductType(string productType) { value.ProductType = productType; return this; }
                public Product Build() => value;
            }
        }
    }

    [Register("com/android/billingclient/api/SkuDetailsParams", DoNotGenerateAcw = true)]
    public sealed class SkuDetailsParams : Java.Lang.Object
    {
        internal IList<string> Skus;
        internal string Type;
        public static Builder NewBuilder() => new Builder();

        public sealed class Builder : Java.Lang.Object
        {
            readonly SkuDetailsParams value = new SkuDetailsParams();
            public Builder SetSkusList(IList<string> skusList) { value.Skus = skusList; return this; }
            public Builder SetType(string type) { value.Type = type; return this; }
            public SkuDetailsParams Build() => value;
        }
    }

    [Register("com/android/billingclient/api/BillingFlowParams", DoNotGenerateAcw = true)]
    public sealed class BillingFlowParams : Java.Lang.Object
    {
        internal IList<ProductDetailsParams> ProductDetailsParamsList;
        internal SkuDetails SkuDetails;
        internal string ObfuscatedAccountId;
        public static Builder NewBuilder() => new Builder();

        public sealed class Builder : Java.Lang.Object
        {
            readonly BillingFlowParams value = new BillingFlowParams();
            public Builder SetProductDetailsParamsList(IList<ProductDetailsParams> list) { value.ProductDetailsParamsList = list; return this; }
            public Builder SetSkuDetails(SkuDetails skuDetails) { value.SkuDetails = skuDetails; return this; }
            public Builder SetObfuscatedAccountId(string obfuscatedAccountid) { value.ObfuscatedAccountId = obfuscatedAccountid; return this; }
            public BillingFlowParams Build() => value;
        }

        public sealed class ProductDetailsParams : Java.Lang.Object
        {
            internal ProductDetails ProductDetails;
            /// <summary>
            /// Kept but read by nothing in this stub; the real library needs an offer token to buy
            /// a subscription.
            /// </summary>
            internal string OfferToken;
            public static Builder NewBuilder() => new Builder();

            public sealed class Builder : Java.Lang.Object
            {
                readonly ProductDetailsParams value = new ProductDetailsParams();
                public Builder SetProductDetails(ProductDetails productDetails) { value.ProductDetails = productDetails; return this; }
                public Builder SetOfferToken(string offerToken) { value.OfferToken = offerToken; return this; }
                public ProductDetailsParams Build() => value;
            }
        }
    }

    [Register("com/android/billingclient/api/ConsumeParams", DoNotGenerateAcw = true)]
    public sealed class ConsumeParams : Java.Lang.Object
    {
        internal string PurchaseToken;
        public static Builder NewBuilder() => new Builder();

        public sealed class Builder : Java.Lang.Object
        {
            readonly ConsumeParams value = new ConsumeParams();
            public Builder SetPurchaseToken(string purchaseToken) { value.PurchaseToken = purchaseToken; return this; }
            public ConsumeParams Build() => value;
        }
    }

    [Register("com/android/billingclient/api/AcknowledgePurchaseParams", DoNotGenerateAcw = true)]
    public sealed class AcknowledgePurchaseParams : Java.Lang.Object
    {
        internal string PurchaseToken;
        public static Builder NewBuilder() => new Builder();

        public sealed class Builder : Java.Lang.Object
        {
            readonly AcknowledgePurchaseParams value = new AcknowledgePurchaseParams();
            public Builder SetPurchaseToken(string purchaseToken) { value.PurchaseToken = purchaseToken; return this; }
            public AcknowledgePurchaseParams Build() => value;
        }
    }

    [Register("com/android/billingclient/api/QueryPurchasesParams", DoNotGenerateAcw = true)]
    public sealed class QueryPurchasesParams : Java.Lang.Object
    {
        internal string ProductType;
        public static Builder NewBuilder() => new Builder();

        public sealed class Builder : Java.Lang.Object
        {
            readonly QueryPurchasesParams value = new QueryPurchasesParams();
            public Builder SetProductType(string productType) { value.ProductType = productType; return this; }
            public QueryPurchasesParams Build() => value;
        }
    }
}
