/*
 * Icon id settings read from the icons section of the main config. FrameIconId is what the
 * FrameUpdate condition searches for on the visible reels.
 */
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Configs
{
    public class Slot450IconsConfig
    {
        public List<int> ScatterIcons { get; set; }

        public List<int> RegularIcons { get; set; }

        public List<int> WildIcons { get; set; }
        
        public List<int> Coins { get; set; }
        
        public int MysteryIconId { get; set; }

        public int FrameIconId { get; set; }

        public int EmptyIconId { get; set; }

        public Dictionary<int, string> JackpotIconsMapping { get; set; }
    }
}
