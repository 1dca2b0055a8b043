/*
 * Declares icon ids 2, 14 and 15 as wild icons, each created with a second argument of 1, and
 * supplies a Slot113IconEnumerator sized by the slot's columns and rows.
 */
using System.Collections.Generic;

using ZALVETIA.Machines.Slot.SlotCommon;

using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot113
{
    internal class Slot113SlotParams : DefaultGraphicsSlotParams
    {
        public Slot113SlotParams()
        {
            WildIcons = new List<IconDescr>
            {
                new IconDescr(2, 1),
                new IconDescr(14, 1),
                new IconDescr(15, 1)
            };
        }

        public override IIconEnumerator CreateIconEnumerator() => new Slot113IconEnumerator(SlotColumns, SlotRows);
    }
}
