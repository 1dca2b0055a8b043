using System.Collections.Generic;
using ReelsEngine;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Slot.Slot117
{
    /// <summary>
    /// Machine 117's parameters: its wilds, the super wilds x2 and x3 (16 and 17, whose expanding animations its icon
    /// model collects), and its icon enumerator, which draws its random wilds and the wheel lady as their icons.
    /// </summary>
    internal class Slot117SlotParams : DefaultGraphicsSlotParams
    {
        public Slot117SlotParams()
        {
            WildIcons = new List<IconDescr> { new IconDescr(16), new IconDescr(17) };
        }

        public override IIconEnumerator CreateIconEnumerator()
        {
            return new Slot117IconEnumerator(SlotColumns, SlotRows);
        }
    }
}
