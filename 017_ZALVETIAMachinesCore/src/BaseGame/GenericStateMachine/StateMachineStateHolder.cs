/*
 * Stores states in a dictionary keyed by their Id. Adding an existing id and getting an unknown id
 * both throw InvalidOperationException. Removing an unknown id does nothing, and HasState checks
 * for an id without throwing.
 */
using System;
using System.Collections.Generic;
using Evtero.Fsm;

namespace ZALVETIA.Machines.Core.BaseGame.GenericStateMachine
{
    public class StateMachineStateHolder : IStateMachineStateHolder
    {
        private readonly IDictionary<string, BaseState> _states = new Dictionary<string, BaseState>();

        /// <summary>
        /// A live view of the dictionary's values that reflects later adds and removes.
        /// </summary>
        public IEnumerable<BaseState> States => _states.Values;

        public void AddState(BaseState state)
        {
            if(_states.ContainsKey(state.Id))
            {
                throw new InvalidOperationException("State with id:" + state.Id + " is already added");
            }
            _states.Add(state.Id, state);
        }

        public void RemoveState(string id)
        {
            _states.Remove(id);
        }

        public bool HasState(string id)
        {
            return _states.TryGetValue(id, out _);
        }
        public BaseState GetState(string id)
        {
            if (_states.TryGetValue(id, out var state))
            {
                return state;
            }

            throw new InvalidOperationException("state with id:" + id + " not found");
        }
    }
}
