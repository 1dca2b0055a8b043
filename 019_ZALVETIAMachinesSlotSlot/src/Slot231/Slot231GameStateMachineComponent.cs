/*
 * This respin multi-engine component creates a Slot214GameStateMachine for SpinResponse, with this
 * component as the spin requestor. It initializes the machine and then stores it as the
 * environment's AbstractGameStateMachine.
 */
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Slot.Slot214.StateMachine;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot231
{
    internal class Slot231GameStateMachineComponent : RespinMultiEngineGameStateMachineComponent
    {
        public Slot231GameStateMachineComponent() : base(-1)
        {
        }
        
        protected override void CreateGameStateMachine()
        {
            _gameStateMachine = new Slot214GameStateMachine<SpinResponse>(_framePulse, this);
            // Initialize runs before the machine is put into the environment, so anything reading
            // it from there gets an initialized machine.
            _gameStateMachine.Initialize();
            _gameEnvironment.AbstractGameStateMachine = _gameStateMachine;
        }
    }
}
