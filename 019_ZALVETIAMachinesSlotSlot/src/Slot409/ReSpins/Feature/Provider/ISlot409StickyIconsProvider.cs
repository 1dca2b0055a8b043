/*
 * Lists the re-spins' sticky icon controls on one side of the grid, one method per kind or mix of
 * chests and scatters, each answering with a list of controls.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Sticky;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Feature.Provider
{
    /// <summary>
    /// The re-spins' sticky icons by kind, on one side of the grid ("Regular" for the single grid).
    /// </summary>
    public interface ISlot409StickyIconsProvider
    {
        /// <summary>
        /// A call through this interface that names no side gets "Regular", since C# takes a
        /// default argument from the type the call is made on.
        /// </summary>
        IList<Slot409StickyIconUiControl> GetAllIcons(string slotSide = "Regular");
        IList<Slot409StickyIconUiControl> GetNewBlackChests(string slotSide = "Regular");
        IList<Slot409StickyIconUiControl> GetNewBrownChests(string slotSide = "Regular");
        IList<Slot409StickyIconUiControl> GetScatters(string slotSide = "Regular");
        IList<Slot409StickyIconUiControl> GetNewWhiteChests(string slotSide = "Regular");
        IList<Slot409StickyIconUiControl> GetBrownBlackChestsAndScatters(string slotSide = "Regular");
        IList<Slot409StickyIconUiControl> GetAllChestsAndScatters(string slotSide = "Regular");
        IList<Slot409StickyIconUiControl> GetNewBrownAndBlackChests(string slotSide = "Regular");
        IList<Slot409StickyIconUiControl> GetNewChests(string slotSide = "Regular");
    }
}
