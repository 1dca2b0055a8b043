/*
 * Configures one newly created transition. It can take the transition's action from another
 * registered transition, subscribe to its Triggered event, and return through Then to the
 * transitions builder for the same source state. Each TakeAction variant builds a TransitionIndex
 * from a transition type and a source and target id, and looks that transition up right away. It
 * then sets this transition's Action to a LazyAction over a delegate that reads the other
 * transition's TransitionAction when invoked, rather than copying it now.
 */
using System;
using ZALVETIA.Machines.Core.Actions;
using Evtero.Events;
using Evtero.Fsm;

namespace ZALVETIA.Machines.Core.BaseGame.GenericStateMachine
{
    public class StateMachineTransitionBuilder<T> : IStateMachineTransitionBuilder<T> where T : AbstractTransition
    {
        private readonly IStateMachineTransitionsBuilder _builder;
        private readonly IStateMachineTransitionHolder _transitionHolder;
        private readonly T _transition;

        public StateMachineTransitionBuilder(IStateMachineTransitionsBuilder builder, IStateMachineTransitionHolder transitionHolder,  T transition)
        {
            _builder = builder;
            _transitionHolder = transitionHolder;
            _transition = transition;
        }

        public IStateMachineTransitionBuilder<T> TakeActionFromState(string sourceState)
        {
            // Uses this transition's own type T, so the borrowed transition must be registered
            // under that same type.
            return TakingActionFromOther<T>(sourceState);
        }

        public IStateMachineTransitionBuilder<T> TakingActionFromOther<TTransition>(string sourceState) where TTransition : AbstractTransition
        {
            // Keeps this transition's target and swaps the source. For a Jackpot-to-FreeSpin
            // transition with sourceState "Stop", it looks up the Stop-to-FreeSpin transition of
            // type TTransition.
            var transitionId = TransitionIndex.FromType<TTransition>(sourceState, _transition.TargetState.Id);
            // GetTransition throws if nothing is registered at that index, so the borrowed
            // transition has to be declared earlier.
            var originalTransition = _transitionHolder.GetTransition(transitionId);
            _transition.Action = new LazyAction(() => originalTransition.TransitionAction);
            return this;
        }

        public IStateMachineTransitionBuilder<T> TakeActionToState<TTransition>(string targetState) where TTransition : AbstractTransition
        {
            // Keeps this transition's source and swaps the target.
            var transitionId = TransitionIndex.FromType<TTransition>(_transition.SourceState.Id, targetState);
            var originalTransition = _transitionHolder.GetTransition(transitionId);
            _transition.Action = new LazyAction(() => originalTransition.TransitionAction);
            return this;
        }
        public IStateMachineTransitionBuilder<T> TakeActionFromTransition<TTransition>(string sourceState, string targetState) where TTransition : AbstractTransition
        {
            // Both ends are given, so any registered transition can be borrowed from.
            var transitionId = TransitionIndex.FromType<TTransition>(sourceState, targetState);
            var originalTransition = _transitionHolder.GetTransition(transitionId);
            _transition.Action = new LazyAction(() => originalTransition.TransitionAction);
            return this;
        }

        public IStateMachineTransitionBuilder<T> SubscribeOnTriggered(Action<Event> action)
        {
            _transition.Triggered += action;
            return this;
        }

        public IStateMachineTransitionsBuilder Then()
        {
            return _builder;
        }
    }
}
