/*
 * Creates the game state machine as an instance of the type argument, initializes it, and only
 * then stores it on MachineEnvironment as the abstract state machine.
 */
using System;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.SlotCommon.GameStateMachine
{
    internal class CustomGameStateMachineComponent<TGameStateMachine> : NewGameStateMachineComponent
        where TGameStateMachine : GameStateMachine<SpinResponse>
    {
        protected override void CreateGameStateMachine()
        {

            _gameStateMachine = CreateStateMachine();
            _gameStateMachine.Initialize();
            MachineEnvironment.AbstractGameStateMachine = _gameStateMachine;
        }
        
        private TGameStateMachine CreateStateMachine()
        {
            // Reflection needs a public constructor on TGameStateMachine that takes the frame
            // pulse and this component; without one, Activator throws MissingMethodException.
            return (TGameStateMachine)Activator.CreateInstance(typeof(TGameStateMachine), _framePulse, this);
        }
    }
}
