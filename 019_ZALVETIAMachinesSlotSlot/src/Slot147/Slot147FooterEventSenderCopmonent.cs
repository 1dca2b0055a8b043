/*
 * Sends the spin's Win message with the win and free-spins amounts from the current response,
 * unless the helper reports a jackpot for it.
 */
using ZALVETIA.Machines.Slot.Events;
using ZALVETIA.Machines.Slot.SlotEventSenders;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot147
{
    internal class Slot147FooterEventSenderCopmonent : FooterEventSenderComponent
    {
        protected override void SendWinMessage(SpinResponse current, SpinResponse previous)
        {
            // When there is a jackpot, this component sends no Win message at all.
            if (!Slot147Helper.IsJackpotReceived(current))
            {
                MachineEnvironment.EventAggregator.SendMessageAsync(new SlotEvents.Win(current.WinAmount, current.FreeSpinsAmount));
            }
        }
    }
}
