/*
 * Collects three lobby skin-name strings as constants so callers share one spelling.
 */
namespace ZALVETIA.Common.UI.UserInterface.LobbyCustomization
{
    public static class LobbyV2Constants
    {
        public const string SpotlightSkinName = "lobby.spotlight";
        public const string MyZoneSkinName = "lobby.myZone";
        public const string AllSlotsSkinName = "lobby.allSlots";
    }
}
