using Evtero;
using Evtero.Platform;
using Slots.Common.Screen;
using Slots.Common.Utils;

namespace Slots.Common
{
    /// <summary>
    /// The slots application's game: the engine's game loop on the platform the host hands in.
    /// </summary>
    public class SlotsGame : Game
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
