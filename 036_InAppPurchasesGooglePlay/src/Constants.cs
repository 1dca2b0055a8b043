/*
 * Holds the SDK name as a compile-time constant string.
 */
namespace InAppPurchases.GooglePlay
{
    public static class Constants
    {
        public const string SdkName = "InAppPurchases.GooglePlay.BillingClient";
    }
}
