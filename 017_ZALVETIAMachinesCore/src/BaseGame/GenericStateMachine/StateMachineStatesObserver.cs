/*
 * Funnels entry into any number of states into one StateEntered event carrying the entered state's
 * id, with the status set to Unknown. It keeps one observer per state, keyed by state id, so it
 * can detach them one at a time or all at once on Dispose.
 */
using System;
using System.Collections.Generic;
using Evtero.Fsm;

namespace ZALVETIA.Machines.Core.BaseGame.GenericStateMachine
{
    public class StateMachineStatesObserver : IDisposable
    {
        public event Action<StateTransitionNotification> StateEntered;

        private IDictionary<string, StateMachineStateObserver> _observedStates;

        public StateMachineStatesObserver()
        {
            _observedStates = new Dictionary<string, StateMachineStateObserver>();
        }

        public void SubscribeStateEvents(AbstractState state)
        {
            var observer = new StateMachineStateObserver(state, OnStateEntered);
            observer.Subscribe();
            
            // Dictionary.Add throws ArgumentException if this state id is already observed.
            _observedStates.Add(state.Id, observer);
        }

        public void UnsubscribeStateEntered(AbstractState state)
        {
            // The indexer throws KeyNotFoundException for a state that was never subscribed.
            _observedStates[state.Id].Unsubscribe();
            _observedStates.Remove(state.Id);
        }

        private void OnStateEntered(AbstractState state)
        {
            var notification = new StateTransitionNotification
            {
                CurrentStateId = state.Id,
                CurrentStateStatus = StateStatus.Unknown
            };

            StateEntered?.Invoke(notification);
        }
        
        public void Dispose()
        {
            foreach (var state in _observedStates)
            {
                state.Value.Unsubscribe();
            }
            _observedStates.Clear();
        }
    }
}
