using System;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.MultiEngine.StateMachine
{
    /// <summary>
    /// The multi-engine game state machine's component on a machine's own state machine type (made, as the custom game
    /// state machine's component makes it, from the frames and this component as its spin requestor).
    /// </summary>
    public class CustomMultiEngineGameStateMachineComponent<TGameStateMachine> : MultiEngineGameStateMachineComponent
        where TGameStateMachine : GameStateMachine<SpinResponse>
    {
        public CustomMultiEngineGameStateMachineComponent(int animEngineIndex = -1) : base(animEngineIndex)
        {
        }

        protected override void CreateGameStateMachine()
        {
            _gameStateMachine = (TGameStateMachine)Activator.CreateInstance(typeof(TGameStateMachine), _framePulse, this);
            _gameStateMachine.Initialize();
            _gameEnvironment.AbstractGameStateMachine = _gameStateMachine;
        }
    }
}
