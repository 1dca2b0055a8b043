using System.Collections.Generic;
using ZALVETIA.Machines.Slot.Slot.Slot409.Configs;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.Features.ViewReels
{
    /// <summary>
    /// A free spin's view reels laid out for the re-spins it triggers (the re-spins' route's, where the answer has
    /// free spins): the free spins show the giant icon on one engine of one cell, its icon at the giant's anchor; the
    /// re-spins' rows show every cell, so each cell the giant covers (its anchor's reels, every row) takes the giant's
    /// icon. On two grids the left grid (the first reels) is the free spins' view. A reading of its names and callers.
    /// </summary>
    public class Slot409ViewReelsModifier : ISlot409ViewReelsModifier
    {
        private readonly Slot409GiantIconsConfig _giantIconsConfig;
        private readonly Slot409ReelEnginesConfig _enginesConfig;

        public Slot409ViewReelsModifier(Slot409GiantIconsConfig giantIconsConfig, Slot409ReelEnginesConfig enginesConfig)
        {
            _giantIconsConfig = giantIconsConfig;
            _enginesConfig = enginesConfig;
        }

        public void UpdateViewReelsForRegularRsFromFs(List<List<int>> viewReels, bool isSingleGrid)
        {
            var anchor = _giantIconsConfig.GiantIconPosition;
            var giantIcon = viewReels[anchor.X][anchor.Y];
            foreach (var reel in _enginesConfig.FreeSpinBigIconEngineReelIndexes)
            {
                for (var row = 0; row < viewReels[reel].Count; row++)
                    viewReels[reel][row] = giantIcon;
            }
        }
    }
}
