/*
 * Keeps everything Slot148Builder builds and only replaces the slot parameters with a new
 * Slot169SlotParams on each call.
 */
using ZALVETIA.Machines.Slot.Slot.Slot148;
using ZALVETIA.Machines.Slot.Slot.Slot169;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    public class Slot169Builder : Slot148Builder
    {
        public override IGraphicsSlotParams GetSlotParameters()
        {
            return new Slot169SlotParams();
        }
    }
}
