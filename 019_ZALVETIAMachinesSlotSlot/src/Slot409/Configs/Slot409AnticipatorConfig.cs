/*
 * Holds fixed anticipation settings: one calculator limited to icon counts 2 to 5 and reel indexes
 * 0 to 4, and a manual calculator with the same icon count range, restricted to reels 1, 2 and 3.
 * Both are read-only from outside.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Shared.Slot.Anticipation.Calculator;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.Configs
{
    public class Slot409AnticipatorConfig
    {
        public AnticipationCalculatorConfig CalculatorConfig { get; private set; } =
            new AnticipationCalculatorConfig
            {
                IconCountLimit = new Range {Min = 2, Max = 5},
                ReelIndexLimit = new Range {Min = 0, Max = 4}
            };

        public ManualReelCalculatorConfig ManualReelCalculatorConfig { get; private set; } =
            new ManualReelCalculatorConfig
            {
                IconCountLimit = new Range {Min = 2, Max = 5},
                ReelIndexes = new List<int> {1, 2, 3}
            };
    }
}
