/*
 * Holds this slot's fixed anticipation settings as three property initialisers: reel spin tuning,
 * the calculator's icon-count and reel-index limits, and a manual reel list.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Shared.Slot.Anticipation;
using ZALVETIA.Machines.Shared.Slot.Anticipation.Calculator;
using ZALVETIA.Machines.Shared.Slot.Anticipation.Config;
using ZALVETIA.Machines.Slot.Slot.Slot450.Configs;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Configs
{
    public class Slot450AnticipationConfig
    {
        public IAnticipationConfig AnticipationConfiguration { get; private set; } = new AnticipationConfig
        {
            SpinSpeed = 300, AccelerationDuration = 100, Duration = 3000
        };

        public AnticipationCalculatorConfig AnticipationCalculatorConfig { get; private set; } = new AnticipationCalculatorConfig
        {
            IconCountLimit = new Range(0, 0) { Min = 2, Max = 5 },
            ReelIndexLimit = new Range(0, 0) { Min = 0, Max = 4 }
        };

        public ManualReelCalculatorConfig ManualReelCalculatorConfig { get; private set; } = new ManualReelCalculatorConfig
        {
            IconCountLimit = new Range(0, 0) { Min = 2, Max = 5 },
            ReelIndexes = new List<int>() { 0, 1, 2, 4 }
        };
    }
}
