/*
 * Icon id groups and line bounds read from "IconsConfig". The three lists start empty rather than
 * null, so a fresh instance can be iterated without null checks.
 */
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.Configs
{
    public class Slot421IconsConfig
    {
        public List<int> RegularIcons { get; set; } = new List<int>();
        public List<int> WildIcons { get; set; } = new List<int>();
        public List<int> PriorityIconIds { get; set; } = new List<int>();
        public int ScatterIconId { get; set; }
        public int MinLine { get; set; }
        public int MaxLine { get; set; }
    }
}
