/*
 * Holds the SDK name constant returned by InAppPurchasesMetronomeEvent.sdk_name.
 */
namespace InAppPurchases.Constants
{
    public static class Sdk
    {
        public const string Name = "InAppPurchases";
    }
}
