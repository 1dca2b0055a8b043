/*
 * Extends the Slot137 configuration: the free-spin slot mode is 2, and icons 23, 24, 25 and the
 * three giant jackpot ids map to states 0, 1 and 2 by position.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.Slot.Slot137;
using ZALVETIA.Machines.Slot.Slot.Slot204.Jackpot;

namespace ZALVETIA.Machines.Slot.Slot.Slot204
{
    public class Slot204Config : Slot137Config,
        ISlot204JackpotIconStates
    {
        public override int FreeSpinSlotMode => 2;

        public IReadOnlyDictionary<int, int> JackpotIconStates { get; } = new Dictionary<int, int>
        {
            {23, 0},
            {24, 1},
            {25, 2},
            {Slot204Constants.GiantJackpotIconIds[0], 0},
            {Slot204Constants.GiantJackpotIconIds[1], 1},
            {Slot204Constants.GiantJackpotIconIds[2], 2}
        };
    }
}
