using System.Collections.Generic;
using ZALVETIA.Machines.Slot.Slot.Slot91;
using ZALVETIA.Machines.Slot.SlotCommon;
using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    /// <summary>
    /// Builder for Slot91 game components: the default set over three rows with its one-cell wild.
    /// </summary>
    public class Slot91Builder : CommonComponentsBuilder
    {
        public override IGraphicsSlotParams GetSlotParameters()
        {
            return new DefaultGraphicsSlotParams
            {
                SlotRows = 3,
                WildIcons = new List<IconDescr>
                {
                    new IconDescr(Slot91Helper.WILD_ICON_ID, 1)
                }
            };
        }
    }
}
