/*
 * Footer with a game state machine and no lines whose Win handler has an empty body, so it does
 * nothing on a Win message.
 */
using ZALVETIA.Machines.Slot.Events;
using static ZALVETIA.Machines.Slot.Events.SlotEvents;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Slot.Slot89
{
  class Slot89FooterComponent : FooterWithGameStateMachine<FooterWithoutLines>
  {
    public override void Handle(Win message)
    {
    }
  }
}
