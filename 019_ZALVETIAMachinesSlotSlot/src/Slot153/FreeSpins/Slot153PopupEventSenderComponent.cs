/*
 * Opens the free-spins start popup on this state entry only when the current response is a scatter
 * spin that carries at least one free spin; otherwise nothing happens.
 */
using ZALVETIA.Machines.Slot.SlotEventSenders;
using Evtero;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Slot.Slot153.FreeSpins
{
    internal class Slot153PopupEventSenderComponent :
        PopupEventSenderComponent
	{

        protected override void ScatterOnParamedEntered(
            SpinResponse current,
            SpinResponse previous)
        {
            if (current.IsScatter && current.FreeSpins.Count > 0)
            {
                OnStartFreeSpinPopup(current, previous);
            }
        }
	}
}
