/*
 * Offers a chainable way to wire transitions out of one source state. Each new transition is
 * created by a caller factory given the target state, registered in the transition holder under
 * the source and target Ids, and attached to the source state. The two holders are shared by every
 * builder that From creates, so transitions added through any of them go into the same registry.
 * Existing transitions can be fetched, removed, or re-attached by type and target name.
 */
namespace ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;

using System;

using Evtero.Fsm;

public class StateMachineTransitionsBuilder : IStateMachineTransitionsBuilder
{
    private readonly BaseState _state;
    private readonly IStateMachineTransitionHolder _transitionHolder;
    private readonly IStateMachineStateHolder _stateHolder;

    public StateMachineTransitionsBuilder(BaseState state, IStateMachineTransitionHolder transitionHolder, IStateMachineStateHolder stateHolder)
    {
        _state = state;
        _transitionHolder = transitionHolder;
        _stateHolder = stateHolder;
    }

    /// <summary>
    /// Returns this builder so calls can chain. The target name is resolved through the state
    /// holder, and the registry is keyed by the resolved state's Id.
    /// </summary>
    public IStateMachineTransitionsBuilder MakeTransitionTo<T>(string targetState, Func<BaseState, T> transitionFactory) where T : AbstractTransition
    {
        var state = _stateHolder.GetState(targetState);
        var transition = transitionFactory(state);
        _transitionHolder.AddTransition(_state.Id, state.Id, transition);
        _state.AddTransition(transition);

        return this;
    }

    /// <summary>
    /// Does the same work as MakeTransitionTo but returns a builder for the new transition, which
    /// also wraps this one.
    /// </summary>
    public IStateMachineTransitionBuilder<T> BuildTransitionTo<T>(string targetState, Func<BaseState, T> transitionFactory) where T : AbstractTransition
    {
        var state = _stateHolder.GetState(targetState);
        var transition = transitionFactory(state);
        _transitionHolder.AddTransition(_state.Id, state.Id, transition);
        _state.AddTransition(transition);

        return new StateMachineTransitionBuilder<T>(this, _transitionHolder, transition);
    }

    public IStateMachineTransitionsBuilder RemoveTransitionTo<T>(string targetState) where T : AbstractTransition
    {
        RemoveTransitionInternal<T>(targetState);

        return this;
    }

    /// <summary>
    /// Detaches the existing transition of type T and attaches that same instance again. The
    /// factory ignores the state it is given and returns the removed transition, so it is not
    /// rebuilt.
    /// </summary>
    public IStateMachineTransitionsBuilder RefreshTransitionTo<T>(string targetState) where T : AbstractTransition
    {
        var transition = RemoveTransitionInternal<T>(targetState);

        return MakeTransitionTo(targetState, (_) => transition);
    }

    /// <summary>
    /// Looks up a transition already registered from this source to the target; nothing new is
    /// created.
    /// </summary>
    public IStateMachineTransitionBuilder<T> OnTransition<T>(string targetState) where T : AbstractTransition
    {
        var state = _stateHolder.GetState(targetState);
        var transition = _transitionHolder.GetTransition<T>(_state.Id, state.Id);

        return new StateMachineTransitionBuilder<T>(this, _transitionHolder, transition);
    }

    /// <summary>
    /// Starts a builder for another source state that shares this builder's holders.
    /// </summary>
    public IStateMachineTransitionsBuilder From(string name)
    {
        return new StateMachineTransitionsBuilder(_stateHolder.GetState(name), _transitionHolder, _stateHolder);
    }

    /// <summary>
    /// The target name is used here as given, not through the state holder, so it must equal the Id
    /// under which the transition was registered. SourceState is cleared before the registry entry
    /// is removed.
    /// </summary>
    private T RemoveTransitionInternal<T>(string targetState) where T : AbstractTransition
    {
        var index = TransitionIndex.FromType<T>(_state.Id, targetState);
        var transition = _transitionHolder.GetTransition<T>(_state.Id, targetState);
        transition.SourceState = null;
        _transitionHolder.RemoveTransition(index);

        return transition;
    }
}
