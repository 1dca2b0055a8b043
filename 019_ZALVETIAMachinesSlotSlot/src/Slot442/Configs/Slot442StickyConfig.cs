/*
 * Holds the sticky icon settings: a holder name, a map from an icon id to its replacement id
 * (empty by default), and a fixed table of neighbour directions.
 */
using ZALVETIA.Machines.Shared.Slot;
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Configs
{
    public class Slot442StickyConfig
    {
        public string Holder { get; set; }

        public Dictionary<int, int> StickyIconsReplacement { get; set; } = new Dictionary<int, int>();

        /// <summary>
        /// Keys are (x, y) offsets to the eight neighbouring cells, where negative y means up, so
        /// (1, -1) is RightUp and (-1, 1) is LeftDown. (0, 0) has no entry.
        /// </summary>
        public Dictionary<(int, int), Direction> UpgradeDirections
            = new Dictionary<(int, int), Direction>()
            {
                { (0, -1), Direction.Up },
                { (0, 1), Direction.Down },
                { (1, 0), Direction.Right },
                { (-1, 0), Direction.Left },
                { (1, -1), Direction.RightUp },
                { (-1, -1), Direction.LeftUp },
                { (1, 1), Direction.RightDown },
                { (-1, 1), Direction.LeftDown },
            };
    }
}
