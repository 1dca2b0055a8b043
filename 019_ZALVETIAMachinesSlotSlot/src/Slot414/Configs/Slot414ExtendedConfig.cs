using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot414.Configs
{
    /// <summary>The grids' heights reel by reel (base game, re-spins, extended re-spins) and the reels whose wilds are collected.</summary>
    public class Slot414ExtendedConfig
    {
        public List<int> ReelsHeight { get; set; } = new List<int>();

        public List<int> ReSpinReelsHeight { get; set; } = new List<int>();

        public List<int> ExtendedReSpinReelsHeight { get; set; } = new List<int>();

        public List<int> WildCollectionReels { get; set; } = new List<int>();
    }
}
