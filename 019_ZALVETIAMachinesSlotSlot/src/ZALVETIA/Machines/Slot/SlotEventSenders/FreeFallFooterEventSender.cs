using Evtero.Actions.Interval;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common;
using ZALVETIA.Machines.Slot.Events.ReelsEvents;
using ZALVETIA.Machines.Slot.SlotCommon.Slot57;
using Triggered = ZALVETIA.Machines.Slot.Events.SkipEvents.Triggered;

namespace ZALVETIA.Machines.Slot.SlotEventSenders
{
    /// <summary>
    /// The footer's events of a free-fall machine (93's): as FooterEventSenderComponent sends them for a spin, and for
    /// each fall too (the free-fall state machine's respin request: the reels accelerate as it is asked for and
    /// decelerate once its answer is in); the footer's skip ends the win animation that holds the next fall, as the
    /// free-fall reels game's skip does.
    /// </summary>
    public class FreeFallFooterEventSender : FooterEventSenderComponent, IListener<Triggered>
    {
        private FreeFallGameStateMachine<SpinResponse> FreeFall => GameStateMachine as FreeFallGameStateMachine<SpinResponse>;

        public override void Subscribe()
        {
            base.Subscribe();
            MachineEnvironment.EventAggregator.AddListener(this);
            if (FreeFall != null)
            {
                FreeFall.Respin.ParamedEntering += OnFallRequest;
                FreeFall.Respin.ParamedExited += OnFallResponse;
            }
        }

        public override void Unsubscribe()
        {
            if (FreeFall != null)
            {
                FreeFall.Respin.ParamedEntering -= OnFallRequest;
                FreeFall.Respin.ParamedExited -= OnFallResponse;
            }
            MachineEnvironment?.EventAggregator.RemoveListener(this);
            base.Unsubscribe();
        }

        private void OnFallRequest(SpinResponse current, SpinResponse previous)
        {
            MachineEnvironment.EventAggregator.SendMessageAsync<Accelerate>();
        }

        private void OnFallResponse(SpinResponse current, SpinResponse previous)
        {
            SendDeceletateMessage();
        }

        public void Handle(Triggered message)
        {
            if (FreeFall == null)
            {
                return;
            }

            End(FreeFall.RegularSpinToRespin.Action);
            End(FreeFall.FreeSpinToRespin.Action);
            End(FreeFall.StopToFreeSpin.Action);
            End(FreeFall.StopToReSpin.Action);
        }

        private static void End(AbstractIntervalAction action)
        {
            if (action != null && !action.IsDone)
            {
                action.End();
            }
        }
    }
}
