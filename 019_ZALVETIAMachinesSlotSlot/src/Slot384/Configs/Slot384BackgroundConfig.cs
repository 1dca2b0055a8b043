using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot384.Configs
{
    /// <summary>
    /// The free spins' mode (and so the background) that each count of reels on the field shows.
    /// </summary>
    public class Slot384BackgroundConfig
    {
        public Dictionary<int, int> ReelSizeToFreeSpinMode { get; set; } = new Dictionary<int, int>();
    }
}
