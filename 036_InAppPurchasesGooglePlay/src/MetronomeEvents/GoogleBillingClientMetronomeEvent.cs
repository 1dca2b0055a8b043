/*
 * Base class for this package's events that gives every subclass one fixed sdk_name for the Google
 * Play billing client.
 */
using InAppPurchases.MetronomeEvents;

namespace InAppPurchases.GooglePlay.MetronomeEvents
{
    public abstract class GoogleBillingClientMetronomeEvent : InAppPurchasesMetronomeEvent
    {
        public override string sdk_name => "InAppPurchases.GooglePlay.BillingClient";
    }
}
