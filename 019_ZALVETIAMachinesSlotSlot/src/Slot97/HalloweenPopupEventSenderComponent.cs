/*
 * Before the base end-of-free-spins popup runs, rewrites every free-spin mode id other than 2 to
 * 1, so the popup only sees 1 or 2.
 */
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.SlotEventSenders;

namespace ZALVETIA.Machines.Slot.Slot.Slot97
{
    internal class HalloweenPopupEventSenderComponent: PopupEventSenderComponent
    {
        protected override void OnEndFreeSpinPopup(SpinResponse current, SpinResponse previous)
        {
            if (current.freeSpinModeId != 2)
            {
                // This changes the response object itself, so later readers of current also see
                // the rewritten id.
                current.freeSpinModeId = 1;
            }

            base.OnEndFreeSpinPopup(current, previous);
        }
    }
}
