namespace Telrania.Purchases.QuavilorStore.Models {
    public static class ProductType {
        /// <summary>
        /// Lowercase strings that must match the Quavilor API values exactly.
        /// </summary>
        public const string PRODUCT_TYPE_ITEM = "item";
        public const string PRODUCT_TYPE_SUBSCRIPTION = "subscription";
        public const string PRODUCT_TYPE_ALL = "all";
    }
}
