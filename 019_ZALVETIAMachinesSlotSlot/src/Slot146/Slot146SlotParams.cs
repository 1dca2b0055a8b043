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
        }

        public override IIconEnumerator CreateIconEnumerator()
        {
            return new Slot146IconEnumerator(SlotColumns, SlotRows);
        }
    }
}
