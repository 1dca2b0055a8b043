/*
 * Routes the slot's background sounds through game-state events on top of the shared auto-spin and
 * free-spin sound component. Subscribe looks up the "Scatter", "Bonus" and "BonusRecovery" states
 * by name and hooks handlers that stop the looping sounds. OnBonusExited resumes the free-spin
 * track. Subscribe must run before Unsubscribe can detach anything, and the three state fields are
 * set only there.
 */
using System;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Shared.Slot.SlotCommon;
using Evtero.Fsm;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.Components
{
    internal class Slot421SoundComponent : AutoSpinsFreeSpinsSoundComponent
    {
        private readonly IGameStateMachine _gameStateMachine;

        private BaseState _bonusState;
        private BaseState _bonusRecoveryState;
        private BaseState _scatterState;

        public Slot421SoundComponent(SlotStateListenerComponent stateListener, IGameStateMachine gameStateMachine,
            string freeSpinSoundName = "free_spins_bg", string autoSpinSoundName = "reels_spin_1",
            string respinSoundName = "respin_background")
            : base(stateListener, freeSpinSoundName, autoSpinSoundName, respinSoundName)
        {
            _gameStateMachine = gameStateMachine;
        }

        public override void Subscribe()
        {
            base.Subscribe();
            // Base wiring runs first. Each call adds the handlers again, so each Subscribe should
            // be paired with one Unsubscribe.
            _scatterState = _gameStateMachine.GetState<BaseState>("Scatter");
            _bonusState = _gameStateMachine.GetState<BaseState>("Bonus");
            _bonusRecoveryState = _gameStateMachine.GetState<BaseState>("BonusRecovery");
            _bonusState.Entered += OnBonusEntered;
            // Normal bonus entry and bonus recovery share one handler, so both silence the same
            // sounds.
            _bonusRecoveryState.Entered += OnBonusEntered;
            _scatterState.Entering += OnScatterEntering;
        }

        public override void Unsubscribe()
        {
            base.Unsubscribe();
            // The state fields stay null until Subscribe has run, so these checks let Unsubscribe
            // run before Subscribe without throwing.
            if (_bonusState != null)
            {
                _bonusState.Entered -= OnBonusEntered;
            }

            if (_bonusRecoveryState != null)
            {
                _bonusRecoveryState.Entered -= OnBonusEntered;
            }

            if (_scatterState != null)
            {
                _scatterState.Entering -= OnScatterEntering;
            }
        }

        /// <summary>
        /// Restarts the free-spin background only while free spins are still running. The bonus
        /// handler stopped it on entry.
        /// </summary>
        protected override void OnBonusExited()
        {
            if (IsFreeSpins)
            {
                StartFreeSpinsSound();
            }
        }

        private void OnScatterEntering()
        {
            StopAutoSpinSound();
        }

        private void OnBonusEntered()
        {
            StopFreeSpinsBgSound();
            StopAutoSpinSound();
        }
    }
}
