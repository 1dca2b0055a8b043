namespace Telrania.Purchases.EPayments.Models {
    /// <summary>
    /// Defines product types.
    /// </summary>
    public static class ProductType {
        /// <summary>
        /// Products that are consumable are purchased and entitles the user the right to use the product once. Consumable products would be “lives” or “virtual currency”.
        ///     - For an Android app running on the Google platform, if a consumable product isn’t consumed, the user can’t purchase it again.
        ///     - For an Android app running on SC platform, once the purchase is delivered(failed or successful), a player can make another purchase in the app without consuming the previous purchase.
        /// </summary>
        public const string INAPP = "INAPP";

        /// <summary>
        /// Subscriptions are products that the user purchases either once and that is renewed or the user purchases every time the product is renewed. For example: “premium service”
        /// </summary>
        public const string SUBSCRIPTION = "SUBS";
    }
}
