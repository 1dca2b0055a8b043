using Evtero;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.Slot213;
using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot199.Controllers
{
    /// <summary>
    /// The cells' places in the reels' holder: a cell (counted line by line, as many a line as the config's reels) stands
    /// a symbol's width a reel and a symbol's height a line from the holder's corner.
    /// </summary>
    internal class Slot199PositionsProvider : ILandingPositionsProvider
    {
        private readonly Slot213Config _slotConfig;

        public Slot199PositionsProvider(Slot213Config slotConfig)
        {
            _slotConfig = slotConfig;
        }

        public Vector2D GetPosition(int position, IReelsConfig reelsConfig)
        {
            var reel = position % _slotConfig.ReelsCount;
            var line = position / _slotConfig.ReelsCount;
            return new Vector2D(reel * reelsConfig.SymbolSize.X, line * reelsConfig.SymbolSize.Y);
        }
    }
}
