using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot213.Models
{
    /// <summary>
    /// What a spin's sticky states do to the overlay rocks: the rocks that land, those whose state changed, those that blow
    /// (none set where nothing blows) and the cells whose rocks go before the next spin.
    /// </summary>
    internal class RocksOverlayAnimationIcons
    {
        public IList<OverlayIconModelWithState> LandingRockIcons { get; } = new List<OverlayIconModelWithState>();

        public IList<OverlayIconModelWithState> UpdatedRockIcons { get; } = new List<OverlayIconModelWithState>();

        public IList<OverlayIconModelWithState> IconsToBlow { get; set; }

        public IList<int> RockPositionsToDelete { get; } = new List<int>();
    }
}
