using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.Features.ViewReels
{
    /// <summary>
    /// Lays a free spin's view reels out for the re-spins it triggers, on one grid or on two.
    /// </summary>
    public interface ISlot409ViewReelsModifier
    {
        void UpdateViewReelsForRegularRsFromFs(List<List<int>> viewReels, bool isSingleGrid);
    }
}
