using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.RespinsSlot;

namespace ZALVETIA.Machines.Slot.MultiEngine
{
    /// <summary>
    /// The multi-engine game state machine's component on the respins state machine (its answers split over the
    /// engines as the multi-engine component splits them).
    /// </summary>
    public class RespinMultiEngineGameStateMachineComponent : MultiEngineGameStateMachineComponent
    {
        public RespinMultiEngineGameStateMachineComponent(int animEngineIndex = -1) : base(animEngineIndex)
        {
        }

        protected override void CreateGameStateMachine()
        {
            _gameStateMachine = new RespinsStateMachine<SpinResponse>(_framePulse, this);
            _gameStateMachine.Initialize();
            _gameEnvironment.AbstractGameStateMachine = _gameStateMachine;
        }
    }
}
