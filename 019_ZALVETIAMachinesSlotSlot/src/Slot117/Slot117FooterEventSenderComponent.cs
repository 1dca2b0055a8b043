/*
 * Skips the base footer win message when the current spin's mini game id is 15 and sends it for
 * every other spin.
 */
using ReelsEngine.BaseGame.ReelNetAPI;

using ZALVETIA.Machines.Slot.SlotEventSenders;

namespace ZALVETIA.Machines.Slot.Slot.Slot117
{
    class Slot117FooterEventSenderComponent : FooterEventSenderComponent
    {
        protected override void SendWinMessage(SpinResponse current, SpinResponse previous)
        {
            if (current.miniGameId != 15)
            {
                base.SendWinMessage(current, previous);
            }
        } 
    }
}
