/*
 * Fixed jackpot timing values, with a shift duration of 250 and a counting delta of 100.
 */
using ZALVETIA.Machines.Slot.SlotCommon.Slot125.Config;

namespace ZALVETIA.Machines.Slot.Slot.Slot200
{
    public class Slot200JackpotConfig : IJackpotConfig
    {
        public int JackpotShiftDuration => 250;

        public int JackpotCountingDelta => 100;
    }
}
