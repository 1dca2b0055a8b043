/*
 * Holds two nested int lists, one for the base game and one for free spins, and neither has a
 * default.
 */
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Configs
{
    public class Slot442StackedReelsFeatureConfig
    {
        public List<List<int>> BaseStackedReels { get; set; }
        public List<List<int>> FSStackedReels { get; set; }
    }
}
