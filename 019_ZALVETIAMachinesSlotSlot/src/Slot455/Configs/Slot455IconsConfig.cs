/*
 * Icon id groups read from the IconsConfig section. The lists start as null, while NoIcon and
 * EmptyIconId default to -1 and 13.
 */
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot455.Configs
{
    public class Slot455IconsConfig
    {
        public List<int> ScatterIcons { get; set; }

        public List<int> RegularIcons { get; set; }

        public List<int> WildIcons { get; set; }

        public int BonusIcon { get; set; }

        public List<int> PriorityIconIds { get; set; }

        public int NoIcon { get; set; } = -1;
        
        public int EmptyIconId { get; set; } = 13;
    }
}
