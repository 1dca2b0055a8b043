/*
 * Event that logs the capabilities billing service initialization produced, stored as the text
 * form of the capabilities value passed to its constructor.
 */
namespace InAppPurchases.GooglePlay.MetronomeEvents
{
    public class BillingServiceInitialized : GoogleBillingClientMetronomeEvent
    {
        public BillingServiceInitialized(BillingServiceCapabilities capabilities)
        {
            billing_capabilities = capabilities.ToString();
        }

        public override string event_type => "billing_service_initialized";
        public string billing_capabilities { get; set; }
    }
}
