/*
 * Turns a state's parameterless Entered event into a call to the given callback with that state.
 * Subscribe and Unsubscribe attach and detach a single handler, and subscribing twice fires the
 * callback twice.
 */
using System;
using Evtero.Fsm;

namespace ZALVETIA.Machines.Core.BaseGame.GenericStateMachine
{
    public class StateMachineStateObserver
    {
        private readonly AbstractState _state;
        private readonly Action<AbstractState> _callingMethod;
        
        public StateMachineStateObserver(AbstractState state, Action<AbstractState> callingMethod)
        {
            _state = state;
            _callingMethod = callingMethod;
        }

        public void Subscribe()
        {
            _state.Entered += OnStateEntered;
        }

        public void Unsubscribe()
        {
            _state.Entered -= OnStateEntered;
        }

        private void OnStateEntered()
        {
            _callingMethod?.Invoke(_state);
        }
    }
}
