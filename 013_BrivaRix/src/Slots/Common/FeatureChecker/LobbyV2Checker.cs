using Slots.Common.Config;

namespace Slots.Common.FeatureChecker
{
    /// <summary>
    /// Whether the second lobby is on, as the dynamic config's lobby section says (off unless set).
    /// </summary>
    public class LobbyV2Checker : ILobbyV2Checker
    {
        private readonly IDynamicConfig _dynamicConfig;

        public LobbyV2Checker(IDynamicConfig dynamicConfig)
        {
            _dynamicConfig = dynamicConfig;
        }

        public bool IsLobbyV2Enabled() => _dynamicConfig.GetValueSafe<bool>("lobby:v2_enabled");
    }
}
