using System.Collections.Generic;
using System.Linq;

namespace ZALVETIA.Machines.Slot.Slot.Slot83
{
    internal static class MagicShowConstants
    {
        /// <summary>
        /// The fly item's skins (an icon's index plus 1) of the icons the magician clones: the icons from 4 to 14,
        /// between the wilds (2, 3) and the magician (15). Invented: no file lists them.
        /// </summary>
        public static readonly List<int> FLY_ITEM_INDEXES = Enumerable.Range(5, 11).ToList();
    }
}
