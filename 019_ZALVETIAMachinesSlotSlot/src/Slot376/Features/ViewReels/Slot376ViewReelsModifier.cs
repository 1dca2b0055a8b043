using System.Collections.Generic;
using ZALVETIA.Machines.Slot.Slot.Slot376.Model.MysteryReplacement;

namespace ZALVETIA.Machines.Slot.Slot.Slot376.Features.ViewReels
{
    /// <summary>
    /// Each replacement's icon put into the view at its cell (the view's reel X, row Y); with onlyFromIcon, only where
    /// the cell holds its from-icon.
    /// </summary>
    public class Slot376ViewReelsModifier : ISlot376ViewReelsModifier
    {
        public void UpdateViewReels(List<List<int>> viewReels, List<Slot376MysteryIconReplacementModel> replacements, bool onlyFromIcon)
        {
            foreach (var replacement in replacements)
            {
                var reel = viewReels[replacement.Position.X];
                if (!onlyFromIcon || reel[replacement.Position.Y] == replacement.FromIconId)
                    reel[replacement.Position.Y] = replacement.ToIconId;
            }
        }
    }
}
