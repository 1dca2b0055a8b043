/*
 * Special-icon item that also holds a win amount and supplies a win animation.
 */
using Evtero.Actions.Interval;
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Slot.Slot.Slot212.SpecialIconPanel
{
    public interface ISlot212SpecialIconItemController : ISpecialIconItemController
    {
        long WinAmount { get; set; }

        AbstractIntervalAction GetWinAction();
    }
}
