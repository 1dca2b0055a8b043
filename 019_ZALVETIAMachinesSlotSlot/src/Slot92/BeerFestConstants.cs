/*
 * Icon index constants used by the BeerFest icon enumerator and draw order component. For the
 * random and cloning wild tuples, the enumerator maps an incoming Item2 tape value back to its
 * Item1 partner. Other tape values above MAX_ICON_INDEX are swapped for a random entry from
 * ORDINARY_ICONS_INDEXES.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.LongIcons;
using ReelsEngine.BaseGame.ReelNetAPI;
using System;

namespace ZALVETIA.Machines.Slot.Slot.Slot92
{
    public class BeerFestConstants
    {
        public const int MAX_ICON_INDEX = 15;
        public const int STICKY_TRANSFORMATION_INDEX = 29;
        public const int ORDINARY_WILD_INDEX = 2;

        public static readonly Tuple<int, int> RANDOM_WILD_ICONS = new Tuple<int, int>(7, 27);
        public static readonly Tuple<int, int> ORDINARY_WILD_ICONS = new Tuple<int, int>(3, 13);
        public static readonly Tuple<int, int> CLONING_WILD_ICONS = new Tuple<int, int>(4, 14);
        public static readonly Tuple<int, int> STICKY_WILD_ICONS = new Tuple<int, int>(5, 15);

        public static readonly List<int> ORDINARY_ICONS_INDEXES = new List<int>
        {
            8,
            9,
            10,
            11,
            12
        };
    }
}
