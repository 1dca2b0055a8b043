/*
 * Swaps in Slot88IconEnumerator, passing the slot's column count as reel count and its row count
 * as line count.
 */
using ZALVETIA.Machines.Slot.SlotCommon;
using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot88
{
    internal class Slot88GraphicsSlotParams : DefaultGraphicsSlotParams
    {
        public override IIconEnumerator CreateIconEnumerator()
        {
            return new Slot88IconEnumerator(SlotColumns, SlotRows);
        }
    }
}
