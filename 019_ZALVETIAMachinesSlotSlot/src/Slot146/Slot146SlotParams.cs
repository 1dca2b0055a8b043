using System.Collections.Generic;
using ZALVETIA.Machines.Slot.SlotCommon;
using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot146
{
    internal class Slot146SlotParams : SeparatedResourceSlotParams
    {
        public Slot146SlotParams()
        {
            // Four rows per scalable part; with 2 parts this gives 8 rows.
            SlotRows = Slot146Constants.ScalablePartCount * 4;
            // The scatter whose landing the builder animates (icon 1, as 142, 144 and 177 land theirs: a reading, as
            // no file of 146 names it).
            ScatterIcons = new List<IconDescr> { new IconDescr(Slot146Constants.ScatterIconId, 1) };
        }

        public override IIconEnumerator CreateIconEnumerator()
        {
            return new Slot146IconEnumerator(SlotColumns, SlotRows);
        }
    }
}
