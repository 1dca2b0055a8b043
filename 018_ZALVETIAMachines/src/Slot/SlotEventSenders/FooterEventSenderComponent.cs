using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Events;
using ZALVETIA.Machines.Slot.Events.ReelsEvents;

namespace ZALVETIA.Machines.Slot.SlotEventSenders
{
    /// <summary>
    /// Tells the footer (and the slot, which adds a win to the balance) what the game state machine does with a
    /// spin: the reels accelerate as it is asked for, decelerate once the response is in, the spin's win as its reels stop, and that they
    /// have stopped.
    /// </summary>
    public class FooterEventSenderComponent : SlotComponent
    {
        public override void Subscribe()
        {
            base.Subscribe();
            if (GameStateMachine == null)
            {
                return;
            }

            GameStateMachine.MakeRequest.ParamedEntering += OnRequest;
            GameStateMachine.MakeRequest.ParamedExited += OnResponse;
            GameStateMachine.Stop.ParamedExited += OnStopped;
            SubscribeWinAmount();
        }

        public override void Unsubscribe()
        {
            if (GameStateMachine != null)
            {
                GameStateMachine.MakeRequest.ParamedEntering -= OnRequest;
                GameStateMachine.MakeRequest.ParamedExited -= OnResponse;
                GameStateMachine.Stop.ParamedExited -= OnStopped;
                UnSubscribeWinAmount();
            }

            base.Unsubscribe();
        }

        /// <summary>The win is sent as the reels stop on the response.</summary>
        protected virtual void SubscribeWinAmount()
        {
            GameStateMachine.Stop.ParamedEntered += SendWinMessage;
        }

        protected virtual void UnSubscribeWinAmount()
        {
            GameStateMachine.Stop.ParamedEntered -= SendWinMessage;
        }

        protected virtual void SendWinMessage(SpinResponse current, SpinResponse previous)
        {
            MachineEnvironment.EventAggregator.SendMessageAsync(new SlotEvents.Win(current.WinAmount, current.FreeSpinsAmount));
        }

        protected virtual void SendDeceletateMessage()
        {
            MachineEnvironment.EventAggregator.SendMessageAsync<Decelerate>();
        }

        protected virtual void SendStopMessage()
        {
            MachineEnvironment.EventAggregator.SendMessageAsync<Stop>();
        }

        private void OnRequest(SpinResponse current, SpinResponse previous)
        {
            MachineEnvironment.EventAggregator.SendMessageAsync<Accelerate>();
        }

        private void OnResponse(SpinResponse current, SpinResponse previous)
        {
            SendDeceletateMessage();
        }

        private void OnStopped(SpinResponse current, SpinResponse previous)
        {
            SendStopMessage();
        }
    }
}
