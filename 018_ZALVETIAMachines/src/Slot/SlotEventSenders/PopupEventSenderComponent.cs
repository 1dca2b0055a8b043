using System;
using ReelsEngine;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.EventArgs;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Events.SoundEvents;

namespace ZALVETIA.Machines.Slot.SlotEventSenders
{
    /// <summary>
    /// Tells the slot's popups and its state (free spins or not) where the game state machine's free spins
    /// begin and end: their start as it enters the free spins' beginning, their end (with the win they
    /// brought) as it enters their end. A machine whose free spins start from its scatter sends the start
    /// from there.
    /// </summary>
    public class PopupEventSenderComponent : SlotComponent
    {
        public override void Subscribe()
        {
            base.Subscribe();
            if (GameStateMachine == null)
            {
                return;
            }

            GameStateMachine.Scatter.ParamedEntered += ScatterOnParamedEntered;
            GameStateMachine.BeginFreeSpins.ParamedEntered += OnStartFreeSpinPopup;
            GameStateMachine.FreeSpinRecovery.ParamedEntered += OnFreeSpinRecovery;
            GameStateMachine.EndOfFreeSpins.ParamedEntered += OnEndFreeSpinPopup;
        }

        public override void Unsubscribe()
        {
            if (GameStateMachine != null)
            {
                GameStateMachine.Scatter.ParamedEntered -= ScatterOnParamedEntered;
                GameStateMachine.BeginFreeSpins.ParamedEntered -= OnStartFreeSpinPopup;
                GameStateMachine.FreeSpinRecovery.ParamedEntered -= OnFreeSpinRecovery;
                GameStateMachine.EndOfFreeSpins.ParamedEntered -= OnEndFreeSpinPopup;
            }

            base.Unsubscribe();
        }

        /// <summary>A scatter's own game shows its popups: nothing is sent unless a machine says so.</summary>
        protected virtual void ScatterOnParamedEntered(SpinResponse current, SpinResponse previous)
        {
        }

        /// <summary>
        /// The free spins start: as many as the spin added to those left before it. Once the start's popup has
        /// closed (whoever shows it holds the start's awaiter), the free spins' own scene can show and they play.
        /// </summary>
        protected virtual async void OnStartFreeSpinPopup(SpinResponse current, SpinResponse previous)
        {
            var previousCount = previous?.CurrentFreeSpins ?? 0;
            var popup = new Awaiter();
            MachineEnvironment.EventAggregator.SendMessage(new FreeSpins.Start(popup, previousCount,
                current.TotalFreeSpins, Math.Max(0, current.CurrentFreeSpins - previousCount), current.freeSpinModeId));
            await popup;
            MachineEnvironment.EventAggregator.SendMessage<StartFreeSpinsClose>();
            GameStateMachine.Resume();
        }

        /// <summary>
        /// Free spins under way as the slot starts (their recovery, told with no popup): they go on from the start's spin, on the
        /// game's next turn (once every component has seen the recovery entered).
        /// </summary>
        protected virtual void OnFreeSpinRecovery(SpinResponse current, SpinResponse previous)
        {
            Evtero.ContextMarshaller.MarshalAsync(Game, GameStateMachine.Resume);
        }

        /// <summary>The free spins end, with the win they brought; once the end's popup has closed the slot goes on.</summary>
        protected virtual async void OnEndFreeSpinPopup(SpinResponse current, SpinResponse previous)
        {
            var popup = new Awaiter();
            MachineEnvironment.EventAggregator.SendMessage(new FreeSpins.End(popup, current.FreeSpinsAmount,
                current.TotalFreeSpins, current.freeSpinModeId));
            await popup;
            GameStateMachine.Resume();
        }
    }
}
