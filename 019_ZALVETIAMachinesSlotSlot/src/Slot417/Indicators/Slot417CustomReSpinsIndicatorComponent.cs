/*
 * Hooks the re-spins indicator to four named states of the game state machine when Initialize
 * runs, and removes every hook when Unsubscribe runs. Each handler reads the re-spin count from
 * the current spin response, using 0 when there is no response. A state the machine lacks is
 * skipped, so the indicator only reacts to the states that exist. Show sets the count before
 * showing, so the indicator never appears with a stale value.
 */
using System;
using Evtero.Fsm;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.Components.CustomReSpinsIndicator;
using ZALVETIA.Machines.Slot.Components;

namespace ZALVETIA.Machines.Slot.Slot.Slot417.Indicators
{
    /// <summary>
    /// The re-spins counter on the game state machine: shown with the re-spins left as re-spins begin (or are restored),
    /// its value the re-spins left as each re-spin comes back to the re-spins' state, hidden as they end.
    /// </summary>
    public class Slot417CustomReSpinsIndicatorComponent : SlotComponent
    {
        private readonly ICustomReSpinsIndicatorController _indicatorController;
        private readonly IGameStateMachine<SpinResponse> _gameStateMachine;
        private readonly IResponseProvider<SpinResponse> _responseProvider;
        /// <summary>
        /// Each subscribed handler adds its own removal to this chain. It starts as a no-op, so
        /// Unsubscribe before Initialize does nothing.
        /// </summary>
        private Action _unsubscribe = () => { };

        public Slot417CustomReSpinsIndicatorComponent(ICustomReSpinsIndicatorController indicatorController,
            IGameStateMachine<SpinResponse> gameStateMachine, IResponseProvider<SpinResponse> responseProvider)
        {
            _indicatorController = indicatorController;
            _gameStateMachine = gameStateMachine;
            _responseProvider = responseProvider;
        }

        public override void Initialize()
        {
            base.Initialize();
            OnEntered("BeginRespins", () => Show(false));
            OnEntered("RespinsRecovery", () => Show(true));
            OnEntered("Respins", Update);
            OnEntered("EndOfRespins", _indicatorController.HideIndicator);
        }

        public override void Unsubscribe()
        {
            _unsubscribe();
            // Resetting the chain stops a second Unsubscribe from detaching the handlers again. A
            // later Initialize then builds a fresh chain.
            _unsubscribe = () => { };
            base.Unsubscribe();
        }

        private void Show(bool isRestore)
        {
            // The value is set first, so it is already correct when the indicator appears.
            Update();
            _indicatorController.ShowIndicator(isRestore);
        }

        private void Update()
        {
            // A missing current response counts as 0 re-spins left.
            _indicatorController.UpdateIndicator(_responseProvider.Current?.ReSpinCount ?? 0);
        }

        private void OnEntered(string stateId, Action handler)
        {
            // Without this check, GetState would be asked for a state the machine does not hold.
            if (!_gameStateMachine.HasState(stateId))
                return;
            var state = _gameStateMachine.GetState<BaseState>(stateId);
            state.Entered += handler;
            // The removal captures this state and this handler, so only that exact subscription is
            // detached.
            _unsubscribe += () => state.Entered -= handler;
        }
    }
}
