using System.Collections.Generic;

namespace ZALVETIA.Machines.Shared.Slot.Anticipation.Calculator
{
    /// <summary>
    /// Anticipation on the reels named, once the icons counted lie in the range.
    /// </summary>
    public class ManualReelCalculatorConfig
    {
        public Range IconCountLimit { get; set; }

        public List<int> ReelIndexes { get; set; }
    }
}
