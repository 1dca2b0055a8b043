using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.Configs
{
    /// <summary>
    /// The free spins' giant icon engine (the slot parameters' fourth, a 1x1 engine) and the view's
    /// reels it covers (1 to 3, the giant icon's columns).
    /// </summary>
    public class Slot409ReelEnginesConfig
    {
        public int FreeSpinBigIconEngineId { get; } = 3;

        public IList<int> FreeSpinBigIconEngineReelIndexes { get; } = new List<int> { 1, 2, 3 };
    }
}
