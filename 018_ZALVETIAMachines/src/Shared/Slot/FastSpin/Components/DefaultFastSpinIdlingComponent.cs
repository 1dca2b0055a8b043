/*
 * Each time the game state machine enters its idle state, the fast spin button is enabled again,
 * which sets it active or idle by the player's choice. A button that a feature has disabled stays
 * as it is, and a machine without that state never gets the handler.
 */
using Evtero.Fsm;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Shared.Slot.FastSpin.Controllers;
using ZALVETIA.Machines.Slot.Components;

namespace ZALVETIA.Machines.Shared.Slot.FastSpin.Components
{
    /// <summary>At the slot's rest (idle) the fast spin button rests too, as the player's choice shows it (unless a feature disabled it).</summary>
    public class DefaultFastSpinIdlingComponent : SlotComponent
    {
        private const string IdleState = "Idle";

        private readonly FastSpinButtonController _controller;
        private readonly IGameStateMachine _stateMachine;

        public DefaultFastSpinIdlingComponent(FastSpinButtonController controller, IGameStateMachine stateMachine)
        {
            _controller = controller;
            _stateMachine = stateMachine;
        }

        public override void Subscribe()
        {
            base.Subscribe();
            if (_stateMachine.HasState(IdleState))
                _stateMachine.GetState<BaseState>(IdleState).Entering += OnIdle;
        }

        public override void Unsubscribe()
        {
            if (_stateMachine.HasState(IdleState))
                _stateMachine.GetState<BaseState>(IdleState).Entering -= OnIdle;
            base.Unsubscribe();
        }

        private void OnIdle()
        {
            // The disabled flag is already false when this call is reached, so its effect is to
            // move the button out of its spin state and back to active or idle.
            if (_controller.ResourcesInitialized && !_controller.ButtonScene.SpinButtonDisabled)
            {
                _controller.EnabledButton();
            }
        }
    }
}
