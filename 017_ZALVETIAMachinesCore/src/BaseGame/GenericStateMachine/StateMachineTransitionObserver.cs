/*
 * Turns a transition's Triggered event into a call to the given callback with that transition,
 * dropping the event argument. Subscribe and Unsubscribe attach and detach a single handler.
 */
using System;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions;
using Evtero.Events;
using Evtero.Fsm;

namespace ZALVETIA.Machines.Core.BaseGame.GenericStateMachine
{
    public class StateMachineTransitionObserver
    {
        private readonly ITransition _transition;
        private readonly Action<ITransition> _callingMethod;
        
        public StateMachineTransitionObserver(ITransition transition, Action<ITransition> callingMethod)
        {
            _transition = transition;
            _callingMethod = callingMethod;
        }

        public void Subscribe()
        {
            _transition.Triggered += OnTransitionTriggered;
        }

        public void Unsubscribe()
        {
            _transition.Triggered -= OnTransitionTriggered;
        }

        private void OnTransitionTriggered(Event e)
        {
            _callingMethod.Invoke(_transition);
        }
    }
}
