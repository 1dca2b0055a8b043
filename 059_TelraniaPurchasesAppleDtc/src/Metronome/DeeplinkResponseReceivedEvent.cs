/*
 * Telemetry raised after a return deep link is parsed, carrying the response code name and
 * correlation id.
 */
namespace Telrania.Purchases.AppleDtc.Metronome
{
    public class DeeplinkResponseReceivedEvent : AppleDtcSdkMetronomeEvent
    {
        public override string event_type => "apple_dtc_deeplink_response_received";
        public string response_code;
        public string operation_name;

        public string correlation_id;
    }
}
