/*
 * Holds the icon indices and reel groups shared by the enumerator, the response providers, the
 * utilities and the wild animation.
 */
using System.Collections.Generic;
using System.Linq;

namespace ZALVETIA.Machines.Slot.Slot.Slot90
{
    class MermaidFantasyConstats
    {
        /// <summary>
        /// Range(6, 9) yields the nine values 6 to 14, and GetRandomIndex draws from this span.
        /// </summary>
        public static readonly List<int> ORDINARY_ICONS = Enumerable.Range(6, 9).ToList();
        public static readonly int[] SHORT_REELS = { 0,1,2 };
        public static readonly List<int> GIRL_INDEXES = new List<int> { 3, 4, 5 };
        public const int SCATTER_INDEX = 1;
        public const int FRESPINS_WILD_INDEX = 15;
        public const int MAX_ICON_INDEX = 25;
        public const int ORDINARY_WILD_INDEX = 2;
        public const int OFFSET_SHORT_REEL = 4;
        public const int OFFSET_GIRL_ICON = 20;
    }
}
