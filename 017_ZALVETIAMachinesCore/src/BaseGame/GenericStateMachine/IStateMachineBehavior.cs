using System.Collections.Generic;
using Evtero.Fsm;

namespace ZALVETIA.Machines.Core.BaseGame.GenericStateMachine
{
    /// <summary>
    /// A set of states and transitions added to a game's state machine, once the behaviors it
    /// requires are in place.
    /// </summary>
    public interface IStateMachineBehavior
    {
        StateMachineBehavior BehaviorType { get; }

        IEnumerable<StateMachineBehavior> RequiredBehavior { get; }

        void Apply(ExclusiveState stm, IStateMachineStateHolder stateHolder, IStateMachineTransitionHolder transitionHolder);
    }

    /// <summary>
    /// Adds or finds the states of a behavior and starts the transitions out of them.
    /// </summary>
    public interface IStateMachineBehaviorBuilder
    {
        IStateMachineStateBuilder AddResponseState(string id);

        IStateMachineStateBuilder AddState(BaseState state);

        IStateMachineStateBuilder OnState(string stateId);

        IStateMachineStateBuilder ReplaceState(BaseState newState);

        IStateMachineTransitionsBuilder From(string name);
    }

    /// <summary>
    /// Hooks work to a state's entry and exit, after its enter action when it has one.
    /// </summary>
    public interface IStateMachineStateBuilder
    {
        IStateMachineStateBuilder SubscribeOnEntered(System.Action action);

        IStateMachineStateBuilder SubscribeOnExited(System.Action action);
    }

    /// <summary>
    /// The states of a game's state machine by id.
    /// </summary>
    public interface IStateMachineStateHolder
    {
        IEnumerable<BaseState> States { get; }

        void AddState(BaseState state);

        void RemoveState(string id);

        bool HasState(string id);

        BaseState GetState(string id);
    }

    /// <summary>
    /// Configures one transition: the action it plays, taken from another transition, and its
    /// trigger handlers.
    /// </summary>
    public interface IStateMachineTransitionBuilder<T> where T : AbstractTransition
    {
        IStateMachineTransitionBuilder<T> TakeActionFromState(string sourceState);

        IStateMachineTransitionBuilder<T> TakingActionFromOther<TTransition>(string sourceState) where TTransition : AbstractTransition;

        IStateMachineTransitionBuilder<T> TakeActionToState<TTransition>(string targetState) where TTransition : AbstractTransition;

        IStateMachineTransitionBuilder<T> TakeActionFromTransition<TTransition>(string sourceState, string targetState) where TTransition : AbstractTransition;

        IStateMachineTransitionBuilder<T> SubscribeOnTriggered(System.Action<Evtero.Events.Event> action);

        IStateMachineTransitionsBuilder Then();
    }

    /// <summary>
    /// A transition of the game as the generic state machine holds and observes it.
    /// </summary>
    public interface ITransition
    {
        BaseState SourceState { get; }

        AbstractState TargetState { get; }

        Evtero.Actions.Interval.AbstractIntervalAction TransitionAction { get; }

        event System.Action<Evtero.Events.Event> Triggered;
    }
}
