using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.SlotCommon.GameStateMachine;
using ZALVETIA.Machines.Slot.SlotCommon.Slot57;

namespace ZALVETIA.Machines.Slot.Slot.Slot57
{
    /// <summary>
    /// The game state machine component of the free fall machines: the free fall game state machine (its respin
    /// request and recovery states) on this component's spin requests.
    /// </summary>
    class FreeFallGameStateMachineComponent : NewGameStateMachineComponent
    {
        protected override void CreateGameStateMachine()
        {
            _gameStateMachine = new FreeFallGameStateMachine<SpinResponse>(_framePulse, this);

            _gameStateMachine.Initialize();
            _gameEnvironment.AbstractGameStateMachine = _gameStateMachine;
        }
    }
}
