/*
 * Sets the fast spin button to its spin state each time the game state machine enters its request
 * state, as long as the button exists, the player has chosen fast spins and the button is not
 * disabled. Subscribe and Unsubscribe attach and detach the handler only when the machine has that
 * state, so a machine without it never plays the animation.
 */
using Evtero.Fsm;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Shared.Slot.FastSpin.Controllers;
using ZALVETIA.Machines.Shared.Slot.FastSpin.UI;
using ZALVETIA.Machines.Slot.Components;

namespace ZALVETIA.Machines.Shared.Slot.FastSpin.Components
{
    /// <summary>The fast spin button plays its spin while a fast spin asks for its answer (unless a feature disabled it).</summary>
    public class DefaultFastSpinButtonAnimationComponent : SlotComponent
    {
        private const string RequestState = "MakeRequest";

        private readonly FastSpinButtonController _controller;
        private readonly IGameStateMachine _stateMachine;

        public DefaultFastSpinButtonAnimationComponent(FastSpinButtonController controller, IGameStateMachine stateMachine)
        {
            _controller = controller;
            _stateMachine = stateMachine;
        }

        public override void Subscribe()
        {
            base.Subscribe();
            if (_stateMachine.HasState(RequestState))
                _stateMachine.GetState<BaseState>(RequestState).Entering += OnSpinStarted;
        }

        public override void Unsubscribe()
        {
            // The same HasState check as in Subscribe keeps this removal paired with the addition
            // made there.
            if (_stateMachine.HasState(RequestState))
                _stateMachine.GetState<BaseState>(RequestState).Entering -= OnSpinStarted;
            base.Unsubscribe();
        }

        private void OnSpinStarted()
        {
            // ResourcesInitialized is tested first because ButtonScene stays null until the button
            // is made, and a disabled button keeps the state a feature gave it.
            if (_controller.ResourcesInitialized && _controller.IsFastSpin && !_controller.ButtonScene.SpinButtonDisabled)
            {
                _controller.ButtonScene.SetState(FastSpinButtonScene.SpinState);
            }
        }
    }
}
