/*
 * Puts replaced icons into a view grid in place.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.Slot.Slot376.Model.MysteryReplacement;

namespace ZALVETIA.Machines.Slot.Slot.Slot376.Features.ViewReels
{
    /// <summary>Puts replaced icons into a view.</summary>
    public interface ISlot376ViewReelsModifier
    {
        /// <summary>
        /// viewReels is indexed [reel][row]. With onlyFromIcon, a cell changes only if it still
        /// holds FromIconId.
        /// </summary>
        void UpdateViewReels(List<List<int>> viewReels, List<Slot376MysteryIconReplacementModel> replacements, bool onlyFromIcon);
    }
}
