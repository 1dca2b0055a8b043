/*
 * Telemetry published on each SDK construction with the user id decoded from the auth token.
 */
namespace Telrania.Purchases.AppleDtc.Metronome
{
    public class SdkCreatedEvent : AppleDtcSdkMetronomeEvent
    {
        public override string event_type => "apple_dtc_sdk_created";
        public string user_id;
    }
}
