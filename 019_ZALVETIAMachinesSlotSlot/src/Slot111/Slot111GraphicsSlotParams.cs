/*
 * Supplies this slot's own icon enumerator, built from the configured column and row counts.
 */
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Slot.Slot111 {
    internal class Slot111GraphicsSlotParams : DefaultGraphicsSlotParams {

        public override ReelsEngine.IIconEnumerator CreateIconEnumerator() {
            return new Slot111IconEnumerator(SlotColumns, SlotRows);
        }

    }

}
