using Evtero.Ext;
using Evtero.Fsm;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Slot.Components;

namespace ZALVETIA.Machines.Slot.Slot.Slot390.Components
{
    /// <summary>
    /// Slot390's reels at rest: as the game's state machine comes to Idle the reels' node plays its idle state, and as
    /// a spin is asked its spin state (in the form of the custom background's states; the node's and states' names are
    /// invented, no file gives them).
    /// </summary>
    public class Slot390ReelsIdleComponent : SlotComponent
    {
        private const string IdleState = "Idle";
        private const string MakeRequestState = "MakeRequest";
        private const string ReelsId = "reels";
        private const string ReelsIdleState = "idle";
        private const string ReelsSpinState = "spin";

        private readonly IGameStateMachine _stateMachine;

        public Slot390ReelsIdleComponent(IGameStateMachine stateMachine)
        {
            _stateMachine = stateMachine;
        }

        public override void Subscribe()
        {
            base.Subscribe();
            if (_stateMachine.HasState(IdleState))
                _stateMachine.GetState<BaseState>(IdleState).Entering += OnIdle;
            if (_stateMachine.HasState(MakeRequestState))
                _stateMachine.GetState<BaseState>(MakeRequestState).Entering += OnSpin;
        }

        public override void Unsubscribe()
        {
            if (_stateMachine.HasState(IdleState))
                _stateMachine.GetState<BaseState>(IdleState).Entering -= OnIdle;
            if (_stateMachine.HasState(MakeRequestState))
                _stateMachine.GetState<BaseState>(MakeRequestState).Entering -= OnSpin;
            base.Unsubscribe();
        }

        private void OnIdle()
        {
            ShowReels(ReelsIdleState);
        }

        private void OnSpin()
        {
            ShowReels(ReelsSpinState);
        }

        private void ShowReels(string state)
        {
            MachineEnvironment.SlotScene.FindById(ReelsId)?.PostStateMachineEvent(state);
        }
    }
}
