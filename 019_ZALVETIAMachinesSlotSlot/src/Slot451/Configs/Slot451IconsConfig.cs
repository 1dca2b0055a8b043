/*
 * Icon id groups and special icon ids for the game, filled from the "IconsConfig" JSON section by
 * Slot451MainConfig.Load.
 */
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.Configs
{
    public class Slot451IconsConfig
    {
        /// <summary>
        /// The list and dictionary properties have no initializers, so they stay null unless the
        /// JSON supplies them.
        /// </summary>
        public List<int>  ScatterIcons { get; set; }

        public int EmptyScatIcon { get; set; }

        public List<int> RegularIcons { get; set; }
        
        public List<int> WildIcons { get; set; }

        public List<int> PriorityIconIds { get; set; }

        public List<int> FreeSpinSymbols { get; set; }

        public List<int> ReSpinPrizeIcons { get; set; }
        
        public int FreeSpinSplitIconId { get; set; }
        
        public int MysteryIcon { get; set; }

        public int NoIcon { get; set; }

        public int EmptyIconId { get; set; }
        
        public Dictionary<int, string> JackpotIconsMapping { get; set; }
    }
}
