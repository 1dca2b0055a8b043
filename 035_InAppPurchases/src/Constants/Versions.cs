/*
 * Holds the SDK version string returned by InAppPurchasesMetronomeEvent.sdk_version.
 */
namespace InAppPurchases.Constants
{
    public static class Versions
    {
        public const string SdkVersionValue = "6.5.3";
    }
}
