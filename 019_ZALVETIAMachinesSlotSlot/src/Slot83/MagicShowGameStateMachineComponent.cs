using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.Slot.Slot83.Respin;
using ZALVETIA.Machines.Slot.SlotCommon.GameStateMachine;

namespace ZALVETIA.Machines.Slot.Slot.Slot83
{
    /// <summary>
    /// The slot's game state machine with the cloning respin's recovery (MagicShowGameStateMachine, which the
    /// cloning takes from the environment), asking the server for its spins as the common one does.
    /// </summary>
    internal class MagicShowGameStateMachineComponent : NewGameStateMachineComponent
    {
        protected override void CreateGameStateMachine()
        {
            _gameStateMachine = new MagicShowGameStateMachine<SpinResponse>(_framePulse, this);
            _gameStateMachine.Initialize();
            _gameEnvironment.AbstractGameStateMachine = _gameStateMachine;
        }
    }
}
