/*
 * Default anticipation settings: limits for the anticipation calculator, plus the timing and spin
 * speed used while a reel is anticipating.
 */
using ZALVETIA.Machines.Shared.Slot.Anticipation.Calculator;
using ZALVETIA.Machines.Shared.Slot.Anticipation.Config;

namespace ZALVETIA.Machines.Slot.Slot.Slot455.Configs
{
    /// <summary>
    /// Anticipation values; Slot455MainConfig.Load reads them from the AnticipationConfig section.
    /// </summary>
    public class Slot455AnticipationConfig
    {
        /// <summary>
        /// The object initializer overwrites the constructor's zeros, so the icon count limit is 5
        /// to 15 and the reel index limit is 0 to 4.
        /// </summary>
        public AnticipationCalculatorConfig AnticipationCalculatorConfig { get; private set; } = new AnticipationCalculatorConfig
        {
            IconCountLimit = new Range(0, 0)
            {
                Min = 5,
                Max = 15
            },
            ReelIndexLimit = new Range(0, 0)
            {
                Min = 0,
                Max = 4
            }
        };

        public IAnticipationConfig AnticipationConfiguration { get; private set; } = new AnticipationConfig
        {
            AccelerationDuration = 100,
            Duration = 3000,
            SpinSpeed = 230
        };
    }
}
