/*
 * Sets SkipIdle while a monopoly feature runs; when it ends, returns the footer to its idle spin
 * state and then clears the flag.
 */
using ZALVETIA.Machines.Slot.Slot.Slot200.Monopoly;
using ZALVETIA.Machines.Slot.SlotCommon;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Slot.Slot200
{
    internal class Slot200FooterComponent : FooterWithTotalWinComponent,
        IListener<MonopolyStartEvent>, IListener<MonopolyEndEvent>
    {
        public void Handle(MonopolyStartEvent message) => SkipIdle = true;

        public void Handle(MonopolyEndEvent message)
        {
            _footer.ToIdleSpin();
            SkipIdle = false;
        }
    }
}
