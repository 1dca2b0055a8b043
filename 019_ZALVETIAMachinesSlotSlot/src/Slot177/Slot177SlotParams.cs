/*
 * Sets this machine's slot parameters: the rapid footer, two scatter icons and a single wild icon,
 * all taken from the shared constants.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.SlotCommon;
using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot177
{
    public class Slot177SlotParams : SeparatedResourceSlotParams
    {
        public Slot177SlotParams()
        {
            FooterType = FooterType.Rapid;
            // The wheel of fortune icon is given the scatter id as its second value, so both
            // scatter entries share id 1 in that position.
            ScatterIcons = new List<IconDescr>
            {
                new IconDescr(Slot177Constants.ScatterIconId, Slot177Constants.ScatterIconId),
                new IconDescr(Slot177Constants.WheelOfFortuneIconId, Slot177Constants.ScatterIconId)
            };

            WildIcons = new List<IconDescr> { new IconDescr(Slot177Constants.WildIconId, Slot177Constants.WildIconId) };
        }
    }
}
