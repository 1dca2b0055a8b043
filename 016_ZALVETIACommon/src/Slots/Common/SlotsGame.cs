using Evtero;
using Evtero.Platform;
using Slots.Common.Screen;
using Slots.Common.Utils;

namespace Slots.Common
{
    /// <summary>
    /// The slots application's game: the engine's game loop (with the V3 scenes' readers) on the
    /// platform the host hands in; the start's game is one (the lobby's screens and the machines
    /// take it as a slots game, the automation plug-ins as a V3 game).
    /// </summary>
    public class SlotsGame : GameV3
    {
        public SlotsGame(IPlatform platform)
            : base(platform)
        {
        }

        /// <summary>
        /// The screen that the lobby and its popups lay out on.
        /// </summary>
        public DeviceScreen DeviceScreen { get; } = new DeviceScreen();

        /// <summary>The host's screens, which a machine turns to its orientation.</summary>
        public ScreenManager ScreenManager { get; set; }
    }
}
