/*
 * Event that records the result of billing client setup. Its constructor fills the response code
 * and debug message through the shared billing-result extension.
 */
using Android.BillingClient.Api;

namespace InAppPurchases.GooglePlay.MetronomeEvents
{
    public class BillingClientSetupFinished : GoogleBillingClientMetronomeEvent,
        IBillingResultContainingEvent
    {
        public BillingClientSetupFinished(BillingResult billingResult)
        {
            this.FillProperties(billingResult);
        }

        public override string event_type => "billing_client_setup_finished";
        public string billing_result_debug_message { get; set; }
        public string billing_response_code { get; set; }
    }
}
