/*
 * Re-spin timing values and integer lookup tables. Slot424MainConfig.Load reads this object first
 * and then replaces each dictionary and list from its own top-level JSON key. A table therefore
 * comes from that key and not from inside the object's own JSON section.
 */
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.Configs
{
    public class Slot424DefaultReSpinsConfig
    {
        public int DelayPerReelStop { get; set; }

        public int ReSpinCounterStartDelay { get; set; }

        public int ReSpinSpinStartDelay { get; set; }

        public int LandingDelay { get; set; }

        public IDictionary<int, int> EngineToConfigMapping { get; set; }

        public IDictionary<int, int> BlankIconsMapping { get; set; }

        public IDictionary<int, int> EngineSizeByIcon { get; set; }

        public IDictionary<int, IList<int>> StickyIconsMapping { get; set; }

        public IDictionary<int, IList<int>> EngineIconMapping { get; set; }
        public IList<int> PossibleEngineRequests { get; set; }
        public IList<int> RangeStarts { get; set; }
        public IList<int> RangeEnds { get; set; }
    }
}
