using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Events;
using ZALVETIA.Machines.Slot.Events.ReelsEvents;
using ZALVETIA.Machines.Slot.RespinsSlot;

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
            if (GameStateMachine is RespinsStateMachine<SpinResponse> respins)
            {
                respins.RespinsRecovery.ParamedEntered += TakeOutRecoveredWin;
            }
        }

        public override void Unsubscribe()
        {
            if (GameStateMachine != null)
            {
                GameStateMachine.MakeRequest.ParamedEntering -= OnRequest;
                GameStateMachine.MakeRequest.ParamedExited -= OnResponse;
                GameStateMachine.Stop.ParamedExited -= OnStopped;
                UnSubscribeWinAmount();
                if (GameStateMachine is RespinsStateMachine<SpinResponse> respins)
                {
                    respins.RespinsRecovery.ParamedEntered -= TakeOutRecoveredWin;
                }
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

        /// <summary>
        /// On a re-spins slot's state machine, no win while re-spins are left: each of their answers tells their win so far,
        /// told once, as the reels stop on the one that leaves none (its respins count 0).
        /// </summary>
        protected virtual void SendWinMessage(SpinResponse current, SpinResponse previous)
        {
            if (current.ReSpinCount <= 0 || !(GameStateMachine is RespinsStateMachine<SpinResponse>))
            {
                MachineEnvironment.EventAggregator.SendMessageAsync(new SlotEvents.Win(current.WinAmount, current.FreeSpinsAmount));
            }
        }

        /// <summary>
        /// Re-spins under way as the game starts (recovered with no answer before the start's): the start's balance holds their
        /// win so far, which their answers tell again; it is taken out of the slot's coins, as re-spins played here hold theirs,
        /// so that their whole win, told as the last stops, is paid once.
        /// </summary>
        protected void TakeOutRecoveredWin(SpinResponse current, SpinResponse previous)
        {
            if (previous == null)
            {
                MachineEnvironment.EventAggregator.SendMessageAsync(new SlotEvents.UpdateUserBalance(-current.WinAmount));
            }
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
