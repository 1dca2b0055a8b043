/*
 * Stores transitions in a dictionary keyed by source id, target id and transition type, so one
 * pair of states can carry several transitions of different types. Adding an existing key throws
 * InvalidOperationException, and removing an absent key does nothing. Looking up an absent key
 * throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions;
using Evtero.Fsm;

namespace ZALVETIA.Machines.Core.BaseGame.GenericStateMachine
{
    public class StateMachineTransitionHolder : IStateMachineTransitionHolder
    {
        private readonly IDictionary<TransitionIndex, AbstractTransition> _transitions = new Dictionary<TransitionIndex, AbstractTransition>();

        /// <summary>
        /// Each entry is fetched again by its key and cast to ITransition, which yields a lazily
        /// evaluated sequence.
        /// </summary>
        public IEnumerable<ITransition> Transitions =>
            _transitions.Select(t => GetTransition(t.Key));

        public void AddTransition<T>(string from, string to, T transition) where T : AbstractTransition
        {
            var transitionIndex = new TransitionIndex(from, to, typeof(T));
            if (_transitions.ContainsKey(transitionIndex))
            {
                throw new InvalidOperationException("Transition from " + from + " to " + to + " already added");
            }
            _transitions.Add(transitionIndex, transition);
        }

        public void RemoveTransition(TransitionIndex transitionIndex)
        {
            _transitions.Remove(transitionIndex);
        }

        public T GetTransition<T>(string from, string to) where T : AbstractTransition
        {
            // typeof(T) is part of the key, so asking with a different T builds a different key
            // than the one used in AddTransition.
            var transitionIndex = new TransitionIndex(from, to, typeof(T));
            return GetTransition<T>(transitionIndex);
        }

        public ITransition GetTransition(TransitionIndex index)
        {
            return (ITransition)GetTransition<AbstractTransition>(index);
        }

        private T GetTransition<T>(TransitionIndex index) where T : AbstractTransition
        {
            if (_transitions.TryGetValue(index, out var transition))
            {
                // The cast throws InvalidCastException if the stored transition is not a T.
                return (T)transition;
            }

            throw new InvalidCastException("transition from " + index.From + " to " + index.To + " not found");
        }
    }
}
