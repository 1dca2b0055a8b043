using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.SlotCommon.GameStateMachine;

namespace ZALVETIA.Machines.Slot.Slot.Slot223.StateMachine
{
    /// <summary>
    /// Makes Slot223's game state machine in place of the base one and puts it into the environment.
    /// </summary>
    internal class Slot223GameStateMachineComponent : NewGameStateMachineComponent
    {
        protected override void CreateGameStateMachine()
        {
            _gameStateMachine = new Slot223GameStateMachine<SpinResponse>(_framePulse, this);
            _gameStateMachine.Initialize();
            _gameEnvironment.AbstractGameStateMachine = _gameStateMachine;
        }
    }
}
