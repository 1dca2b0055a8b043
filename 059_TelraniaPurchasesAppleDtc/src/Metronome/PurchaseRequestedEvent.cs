/*
 * Telemetry published just before the checkout URL is opened, linking the product id to the
 * purchase correlation id.
 */
namespace Telrania.Purchases.AppleDtc.Metronome
{
    public class PurchaseRequestedEvent : AppleDtcSdkMetronomeEvent
    {
        public override string event_type => "apple_dtc_purchase_requested";
        public string correlation_id;

        public string product_id;
    }
}
