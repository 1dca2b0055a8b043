using System.Collections.Generic;
using ReelsEngine;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Slot.Slot134
{
    /// <summary>Machine 134's slot: its scatters (the wheel of fortune icon counts as one) and its wild.</summary>
    public class Slot134SlotParams : SeparatedResourceSlotParams
    {
        public Slot134SlotParams()
        {
            ScatterIcons = new List<IconDescr>
            {
                new IconDescr(Slot134Constants.ScatterIconId, Slot134Constants.ScatterIconId),
                new IconDescr(Slot134Constants.WheelOfFortuneIconId, Slot134Constants.ScatterIconId)
            };

            WildIcons = new List<IconDescr> { new IconDescr(Slot134Constants.WildIconId, Slot134Constants.WildIconId) };
        }
    }
}
