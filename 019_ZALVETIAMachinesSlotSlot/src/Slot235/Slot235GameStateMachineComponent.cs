/*
 * This state machine component creates a Slot197GameStateMachine for SpinResponse, with itself as
 * the spin requestor. It initializes the machine first and only then stores it as the game
 * environment's AbstractGameStateMachine.
 */
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Slot.Slot197.Respins;
using ZALVETIA.Machines.Slot.SlotCommon.GameStateMachine;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot235
{
    internal class Slot235GameStateMachineComponent : NewGameStateMachineComponent
    {
        protected override void CreateGameStateMachine()
        {
            _gameStateMachine = new Slot197GameStateMachine<SpinResponse>(_framePulse, this);
            _gameStateMachine.Initialize();
            _gameEnvironment.AbstractGameStateMachine = _gameStateMachine;
        }
    }
}
