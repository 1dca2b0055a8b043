using Slots.Common.Config;
using Slots.Common.FeatureChecker;

namespace Slots.Common.Scene.Resources
{
    /// <summary>
    /// The host's facelift checker that the machines' footers take: the face-lifted look as the dynamic config's lobby
    /// section says (off unless set), the second lobby as the lobby's own checker says.
    /// </summary>
    public class FaceliftFeatureChecker : IFaceliftFeatureChecker
    {
        private readonly IDynamicConfig _dynamicConfig;
        private readonly ILobbyV2Checker _lobbyV2Checker;

        public FaceliftFeatureChecker(IDynamicConfig dynamicConfig, ILobbyV2Checker lobbyV2Checker)
        {
            _dynamicConfig = dynamicConfig;
            _lobbyV2Checker = lobbyV2Checker;
        }

        public bool FaceliftEnabled() => _dynamicConfig.GetValueSafe<bool>("lobby:facelift_enabled");

        public bool IsLobbyV2Enabled() => _lobbyV2Checker.IsLobbyV2Enabled();
    }
}
