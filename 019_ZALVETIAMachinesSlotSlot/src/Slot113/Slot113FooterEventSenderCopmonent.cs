/*
 * Changes when the footer gets its decelerate and win messages for this slot. The decelerate
 * message is held back when the view reels hold a random-wild icon or the spin has a random
 * multiplier. The win message is held back for random-multiplier spins and for spins whose
 * progressive states have checkpoints. All other spins use the usual behaviour.
 */
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Slot.Slot113;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Scene.V2;
using ReelsEngine;
using ReelsEngine.BaseGame;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using ZALVETIA.Machines.Slot.Events;
using ZALVETIA.Machines.Slot.SlotEventSenders;
using System.Linq;
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot113
{
    class Slot113FooterEventSenderCopmonent : FooterEventSenderComponent
    {
        protected override void SendDeceletateMessage()
        {
            // The multiplier check sits inside the per-reel predicate, so it only counts when
            // viewReels has at least one reel.
            if(SpinResult != null && SpinResult.viewReels.Any(reel => reel.Contains(Slot113Helper.RANDOM_WILD_ICON_ID) || reel.Contains(Slot113Helper.RANDOM_WILD_REEL_ICON_ID) || Slot113Helper.IsRandomMultiplierReceived(SpinResult)))
            {
                return;
            }

            base.SendDeceletateMessage();
        }


        protected override void SendWinMessage(ReelsEngine.BaseGame.ReelNetAPI.SpinResponse current, ReelsEngine.BaseGame.ReelNetAPI.SpinResponse previous)
        {
            if(Slot113Helper.IsRandomMultiplierReceived(current))
            {
                return;
            }

            // A ProgressiveStates value that is not a List<ProgressiveState> becomes null here,
            // which counts as having no checkpoints.
            var progressiveStates = current.ProgressiveStates as List<ProgressiveState>;

            if (progressiveStates != null && progressiveStates.Any(t => t.checkpoints != null))
            {
                return;
            }

            MachineEnvironment.EventAggregator.SendMessageAsync(
                new SlotEvents.Win(current.WinAmount, current.FreeSpinsAmount));
        }
    }
}
