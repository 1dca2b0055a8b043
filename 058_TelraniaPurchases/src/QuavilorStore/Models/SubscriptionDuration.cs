/*
 * Uppercase period names for a Quavilor subscription, compared as exact strings.
 */
namespace Telrania.Purchases.QuavilorStore.Models {
    public static class SubscriptionDuration {
        public const string YEAR = "YEAR";
        public const string MONTH = "MONTH";
        public const string WEEK = "WEEK";
    }
}
