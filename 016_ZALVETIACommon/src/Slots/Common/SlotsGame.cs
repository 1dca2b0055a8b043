using Evtero;
using Evtero.Platform;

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
    }
}
