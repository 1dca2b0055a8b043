/*
 * Adds small helpers to the billing library's result type: two tests of the response code (Ok and
 * user cancelled) and a one-line text holding the code and the debug message.
 */
using Android.BillingClient.Api;

namespace InAppPurchases.GooglePlay.Extension
{
    internal static class BillingResultExtension
    {
        public static bool IsOk(this BillingResult result)
        {
            return result.ResponseCode == BillingResponseCode.Ok;
        }

        public static bool IsUserCanceled(this BillingResult result)
        {
            return result.ResponseCode == BillingResponseCode.UserCancelled;
        }

        public static string ToDebugString(this BillingResult result)
        {
            return $"Response code = [{result.ResponseCode}], DebugMessage = [{result.DebugMessage}]";
        }
    }
}
