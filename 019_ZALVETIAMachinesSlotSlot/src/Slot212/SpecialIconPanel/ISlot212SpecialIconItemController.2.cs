using Evtero;
using Evtero.Actions.Interval;

namespace ZALVETIA.Machines.Slot.Slot.Slot212.SpecialIconPanel
{
    /// <summary>
    /// One item of the special icon panel, with its icon count, win amount and bounds on screen.
    /// </summary>
    public interface ISlot212SpecialIconItemController
    {
        int Index { get; }
        int IconsCount { get; set; }
        long WinAmount { get; set; }
        Rectangle Bounds { get; }

        /// <summary>
        /// Returns the action for the win animation of this item.
        /// </summary>
        AbstractIntervalAction GetWinAction();
    }
}
