/*
 * Fills the two billing-result fields of any event that implements the interface, storing the
 * response code as its enum text and the debug message unchanged.
 */
using Android.BillingClient.Api;

namespace InAppPurchases.GooglePlay.MetronomeEvents
{
    internal static class BillingResultContainingEventExtension
    {
        public static void FillProperties(this IBillingResultContainingEvent containingEvent, BillingResult billingResult)
        {
            containingEvent.billing_response_code = billingResult.ResponseCode.ToString();
            containingEvent.billing_result_debug_message = billingResult.DebugMessage;
        }
    }
}
