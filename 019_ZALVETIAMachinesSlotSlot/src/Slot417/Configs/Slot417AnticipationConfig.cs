/*
 * Anticipation settings read from the AnticipationConfig JSON section: a general anticipation
 * config, plus a reel index and a calculator config for regular scatter win anticipation.
 */
using ZALVETIA.Machines.Shared.Slot.Anticipation.Calculator;
using ZALVETIA.Machines.Shared.Slot.Anticipation.Config;

namespace ZALVETIA.Machines.Slot.Slot.Slot417.Configs
{
    /// <summary>
    /// Класс конфига антиципаций
    /// </summary>
    public class Slot417AnticipationConfig
    {
        public int RegularScatWinAnticipationReel { get; set; }
        public AnticipationConfig AnticipationConfiguration { get; set; }
        public AnticipationCalculatorConfig RegularScatWinAnticipationCalculatorConfig { get; set; }
    }
}
