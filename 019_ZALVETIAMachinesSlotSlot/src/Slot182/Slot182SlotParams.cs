/*
 * Sets the Slot182 grid to LineCount rows by ReelCount columns. Each scatter, bonus and wild id
 * from the constants is wrapped in an IconDescr with a second argument of 1.
 */
using System.Linq;
using ZALVETIA.Machines.Slot.SlotCommon;
using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot182
{
    internal class Slot182SlotParams : SeparatedResourceSlotParams
    {
        public Slot182SlotParams()
        {
            SlotRows = Slot182Constants.LineCount;
            SlotColumns = Slot182Constants.ReelCount;
            ScatterIcons = Slot182Constants.ScatterIconIds.Select(i => new IconDescr(i, 1)).ToList();
            BonusIcons = Slot182Constants.BonusIconIds.Select(i => new IconDescr(i, 1)).ToList();
            WildIcons = Slot182Constants.WildIconIds.Select(i => new IconDescr(i, 1)).ToList();
        }
    }
}
