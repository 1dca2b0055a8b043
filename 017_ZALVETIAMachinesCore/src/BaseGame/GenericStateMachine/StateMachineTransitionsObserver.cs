/*
 * Turns transitions firing into paired state-exit and state-entry notifications. Each subscribed
 * transition gets its own observer, stored under a key of source Id, target Id and transition
 * type. Every observer reports through OnTransitionTriggered, which raises StateExited and then
 * StateEntering. Disposing unsubscribes every stored observer and empties the map.
 */
namespace ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;

using System;
using System.Collections.Generic;

using Evtero.Fsm;
using Evtero.Utils;

using GameStateMachine.Transitions;

/// <summary>
/// Used as a dictionary key. The default struct equality compares all three fields, so two indexes
/// with the same names and type are treated as the same key.
/// </summary>
public struct TransitionIndex
{
    public readonly string From;
    public readonly string To;
    public readonly Type TransitionType;

    public TransitionIndex(string from, string to, Type transitionType)
    {
        TransitionType = transitionType;
        From = from;
        To = to;
    }

    public static TransitionIndex FromType<T>(string from, string to) where T : AbstractTransition
    {
        return new TransitionIndex(from, to, typeof(T));
    }
}

public class StateMachineTransitionsObserver : IDisposable
{
    public event Action<StateTransitionNotification> StateEntering;
    public event Action<StateTransitionNotification> StateExited;

    /// <summary>
    /// Maps each subscribed transition's index to its observer so unsubscribing can find the same
    /// observer again.
    /// </summary>
    private readonly IDictionary<TransitionIndex, StateMachineTransitionObserver> _observedTransitions;

    public StateMachineTransitionsObserver()
    {
        _observedTransitions = new Dictionary<TransitionIndex, StateMachineTransitionObserver>();
    }

    /// <summary>
    /// The observer is subscribed before it is stored. Adding an index that is already present
    /// makes Dictionary.Add throw ArgumentException.
    /// </summary>
    public void SubscribeTransitionEvents(ITransition transition)
    {
        TransitionIndex index = new(transition.SourceState.Id, transition.TargetState.Id, transition.GetType());
        StateMachineTransitionObserver observer = new(transition, OnTransitionTriggered);
        observer.Subscribe();
        _observedTransitions.Add(index, observer);
    }

    /// <summary>
    /// Looking up an index that was never subscribed throws KeyNotFoundException before any
    /// removal.
    /// </summary>
    public void UnsubscribeTransitionEvents(ITransition transition)
    {
        TransitionIndex index = new(transition.SourceState.Id, transition.TargetState.Id, transition.GetType());
        _observedTransitions[index].Unsubscribe();

        _observedTransitions.Remove(index);
    }

    /// <summary>
    /// Exit is raised before entry. Only the exit notification carries NextStateId, while the entry
    /// one leaves it unset. The null-conditional calls mean an event with no handlers is skipped.
    /// </summary>
    private void OnTransitionTriggered(ITransition transition)
    {
        var exitNotification = new StateTransitionNotification
        {
            CurrentStateId = transition.SourceState.Id,
            CurrentStateStatus = StateStatus.DEACTIVATED,
            NextStateId = transition.TargetState.Id,
        };
        StateExited?.Invoke(exitNotification);

        var entryNotification = new StateTransitionNotification
        {
            CurrentStateId = transition.TargetState.Id,
            CurrentStateStatus = StateStatus.ACTIVATED,
        };
        StateEntering?.Invoke(entryNotification);
    }

    /// <summary>
    /// After Clear, a second Dispose finds nothing to unsubscribe.
    /// </summary>
    public void Dispose()
    {
        foreach(var entry in _observedTransitions)
        {
            entry.Value.Unsubscribe();
        }

        _observedTransitions.Clear();
    }
}
