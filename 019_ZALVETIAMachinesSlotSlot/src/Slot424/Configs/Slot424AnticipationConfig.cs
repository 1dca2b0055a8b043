/*
 * Default anticipation settings: the calculator limits on how many icons and which reels count,
 * plus the timing values for the anticipation spin.
 */
using ZALVETIA.Machines.Shared.Slot.Anticipation.Calculator;
using ZALVETIA.Machines.Shared.Slot.Anticipation.Config;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.Configs
{
    public class Slot424AnticipationConfig
    {
        public AnticipationCalculatorConfig AnticipationCalculatorConfig { get; private set; } =
            new AnticipationCalculatorConfig
            {
                IconCountLimit = new Range(0, 0) {Min = 2, Max = 5},
                ReelIndexLimit = new Range(0, 0) {Min = 0, Max = 4}
            };

        public IAnticipationConfig AnticipationConfiguration { get; private set; } = new AnticipationConfig
        {
            AccelerationDuration = 200,
            Duration = 1000,
            SpinSpeed = 400,
        };
    }
}
