/*
 * Footer event sender that withholds the deceleration message when any view reel of the current
 * spin result contains icon id 14 or 15. It also drops the win message when any progressive state
 * has checkpoints. Otherwise it publishes a Win with the response's win amount and free spins
 * amount.
 */
using System.Linq;
using static ZALVETIA.Machines.Slot.Events.SlotEvents;
using ZALVETIA.Machines.Slot.SlotEventSenders;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common;
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Slot.Slot.Slot101.Footer
{
    internal class Slot101FooterComponent : FooterEventSenderComponent
    {
        protected override void SendDeceletateMessage()
        {
            SpinResult result = MachineEnvironment.ResponseWrapper.SpinResult;
            if (result != null)
            {
                // With no spin result available, the check is skipped and the base message is
                // sent.
                if (result.viewReels.Any(reel => reel.Contains(14) || reel.Contains(15))) return;
            }
            base.SendDeceletateMessage();
        }

        protected override void SendWinMessage(SpinResponse current, SpinResponse previous)
        {
            var states = current.ProgressiveStates;
            // The win is suppressed only when the ProgressiveStates property is non-null and the
            // extension reports a state with checkpoints.
            if (states != null && SpinResponseExtensions.ProgressiveStates(current).Any(t => t.checkpoints != null)) return;
            ((IEventPublisher)MachineEnvironment.EventAggregator).SendMessageAsync(new Win(current.WinAmount, current.FreeSpinsAmount));
        }
    }
}
