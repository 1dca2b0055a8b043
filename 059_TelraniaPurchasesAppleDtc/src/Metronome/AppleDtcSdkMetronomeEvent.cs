/*
 * Base for telemetry events published through MetronomeManager; each subclass supplies only its
 * event_type, while the SDK name and version are fixed here and exposed under two property names.
 */
using Melretix.Metronome.Abstractions;

namespace Telrania.Purchases.AppleDtc.Metronome
{
    public abstract class AppleDtcSdkMetronomeEvent : IMetronomeEventV2
    {
        public abstract string event_type { get; }
        public string SdkName => sdk_name;
        public string SdkVersion => sdk_version;
        public string sdk_name => "Telrania.Purchases.AppleDtc";
        public string sdk_version => "2.1.0";
    }
}
