/*
 * Base for analytics events that adds the SDK name and version from the constants. The PascalCase
 * properties return the snake_case ones; subclasses supply event_type and may override sdk_name,
 * which SdkName then reflects.
 */
using Melretix.Metronome.Abstractions;
using Constants = InAppPurchases.Constants;

namespace InAppPurchases.MetronomeEvents
{
    public abstract class InAppPurchasesMetronomeEvent : IMetronomeEventV2
    {
        public abstract string event_type { get; }

        public string SdkName { get { return sdk_name; } }
        public string SdkVersion { get { return sdk_version; } }

        public virtual string sdk_name { get { return Constants.Sdk.Name; } }
        public string sdk_version { get { return Constants.Versions.SdkVersionValue; } }
    }
}
