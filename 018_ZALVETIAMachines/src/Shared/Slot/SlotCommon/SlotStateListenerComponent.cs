/*
 * Turns the game state machine's state entries and exits into mode flags and events. Subscribe
 * hooks a handler onto the Entered event of each named state the machine has, and onto the Bonus
 * state's Exited event, recording a matching removal in one chained delegate. Unsubscribe runs
 * that delegate and clears it, so the next Subscribe starts with none recorded. Auto spin start
 * and end messages set IsAutoSpins and raise their events directly. The start handlers ignore
 * repeats while their mode is on, so a begin state followed by its recovery state raises only one
 * started event.
 */
using System;
using Evtero.Fsm;
using Slots.Common;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Slot.Components;
using AutoSpinEvents = ZALVETIA.Machines.Slot.Events.AutoSpinEvents;

namespace ZALVETIA.Machines.Shared.Slot.SlotCommon
{
    /// <summary>
    /// Follows a game state machine slot's free spins, respins and bonus through its states (those it has: the begin
    /// and recovery states start a mode, its end state ends it) and its auto spins through the footer's messages;
    /// tells each change.
    /// </summary>
    public class SlotStateListenerComponent : ListenerSlotComponent,
        IListener<AutoSpinEvents.Start>, IListener<AutoSpinEvents.End>
    {
        private readonly IGameStateMachine _gameStateMachine;
        /// <summary>
        /// Every removal recorded during Subscribe, chained with +=; null before the first
        /// subscription and again after Unsubscribe.
        /// </summary>
        private Action _unsubscribe;

        public SlotStateListenerComponent(IGameStateMachine gameStateMachine)
        {
            _gameStateMachine = gameStateMachine;
        }

        public event Action FreeSpinsStarted;

        public event Action FreeSpinsEnded;

        public event Action ReSpinsStarted;

        public event Action ReSpinsEnded;

        public event Action AutoSpinsStarted;

        public event Action AutoSpinsEnded;

        public event Action BonusExited;

        public bool IsFreeSpins { get; private set; }

        public bool IsReSpins { get; private set; }

        public bool IsAutoSpins { get; private set; }

        public override void Subscribe()
        {
            base.Subscribe();
            // A recovered session enters the recovery state instead of the begin state, so both
            // states share one handler.
            OnEntered("BeginFreeSpins", OnFreeSpinsStarted);
            OnEntered("FreeSpinRecovery", OnFreeSpinsStarted);
            OnEntered("EndOfFreeSpins", OnFreeSpinsEnded);
            OnEntered("BeginRespins", OnReSpinsStarted);
            OnEntered("RespinsRecovery", OnReSpinsStarted);
            OnEntered("EndOfRespins", OnReSpinsEnded);
            if (_gameStateMachine.HasState("Bonus"))
            {
                var bonus = _gameStateMachine.GetState<BaseState>("Bonus");
                bonus.Exited += OnBonusExited;
                _unsubscribe += () => bonus.Exited -= OnBonusExited;
            }
        }

        public override void Unsubscribe()
        {
            // Removals run before base.Unsubscribe, the reverse of the order Subscribe uses.
            _unsubscribe?.Invoke();
            _unsubscribe = null;
            base.Unsubscribe();
        }

        public void Handle(AutoSpinEvents.Start message)
        {
            IsAutoSpins = true;
            AutoSpinsStarted?.Invoke();
        }

        public void Handle(AutoSpinEvents.End message)
        {
            IsAutoSpins = false;
            AutoSpinsEnded?.Invoke();
        }

        /// <summary>
        /// A state the machine lacks is skipped, so a slot without respins never raises their
        /// events; the lambda captures this state and handler so the same delegate is removed
        /// later.
        /// </summary>
        private void OnEntered(string stateId, Action handler)
        {
            if (!_gameStateMachine.HasState(stateId))
            {
                return;
            }

            var state = _gameStateMachine.GetState<BaseState>(stateId);
            state.Entered += handler;
            _unsubscribe += () => state.Entered -= handler;
        }

        private void OnFreeSpinsStarted()
        {
            if (IsFreeSpins)
            {
                return;
            }

            IsFreeSpins = true;
            FreeSpinsStarted?.Invoke();
        }

        private void OnFreeSpinsEnded()
        {
            // Clears the flag and raises the event even when no start was seen, unlike the start
            // handlers.
            IsFreeSpins = false;
            FreeSpinsEnded?.Invoke();
        }

        private void OnReSpinsStarted()
        {
            if (IsReSpins)
            {
                return;
            }

            IsReSpins = true;
            ReSpinsStarted?.Invoke();
        }

        private void OnReSpinsEnded()
        {
            IsReSpins = false;
            ReSpinsEnded?.Invoke();
        }

        private void OnBonusExited()
        {
            BonusExited?.Invoke();
        }
    }
}
