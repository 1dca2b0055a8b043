using System.Collections.Generic;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Slot.Slot426
{
    /// <summary>The icons' draw order where the given icons (a scatter, a wild) are drawn above the others.</summary>
    public class Slot426IconsComparer : DefaultIconsComparer
    {
        public Slot426IconsComparer(List<int> upperDrawOrderIcons) : base(upperDrawOrderIcons)
        {
        }
    }
}
