/*
 * Swaps in a respins state machine that is driven by the frame pulse and uses this component as
 * its spin requestor. The machine is initialized before it is handed to the game environment.
 */
using Evtero;
using Evtero.Components;
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.SlotCommon.GameStateMachine;

namespace ZALVETIA.Machines.Slot.RespinsSlot
{
    class RespinStateMachineComponent : NewGameStateMachineComponent
    {
        protected override void CreateGameStateMachine()
        {
            _gameStateMachine = new RespinsStateMachine<SpinResponse>(_framePulse, this);

            _gameStateMachine.Initialize();
            _gameEnvironment.AbstractGameStateMachine = _gameStateMachine;
        }
    }
}
