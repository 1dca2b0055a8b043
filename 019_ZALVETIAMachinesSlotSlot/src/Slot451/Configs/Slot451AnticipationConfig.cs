/*
 * Fixed anticipation settings, built in property initializers: limits for the anticipation
 * calculator and the speed and timing values handed to reel anticipators.
 */
using ZALVETIA.Machines.Shared.Slot.Anticipation.Calculator;
using ZALVETIA.Machines.Shared.Slot.Anticipation.Config;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.Configs
{
    public class Slot451AnticipationConfig
    {
        public AnticipationCalculatorConfig AnticipationCalculatorConfig { get; private set; } = new AnticipationCalculatorConfig()
        {
            
            ReelIndexLimit = new Range(0, 0)
            {
                Min = 0,
                Max = 4
            },

            IconCountLimit = new Range(0, 0)
            {
                Min = 5,
                Max = 15
            }
        };

        public IAnticipationConfig AnticipationConfiguration { get; private set; } = new AnticipationConfig()
        {
            AccelerationDuration = 100,
            SpinSpeed = 230,
            Duration = 3000
        };
    }
}
