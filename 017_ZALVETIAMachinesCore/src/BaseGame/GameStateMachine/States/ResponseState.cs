/*
 * Reads its responses from a holder it shares with other states and transitions. It raises its
 * response events after the base enter, entered and exit handling, each with the holder's current
 * and previous response, and it reports no active child states.
 */
namespace ZALVETIA.Machines.Core.BaseGame.GameStateMachine.States;

using System;
using System.Collections.Generic;

using Evtero.Events;
using Evtero.Fsm;

using ReelNetAPI;

/// <summary>
/// A leaf state that reports the responses held when it is entered and left.
/// </summary>
public class ResponseState<TResponse> : BaseState, IState<TResponse> where TResponse : SpinResponse
{
    /// <summary>
    /// This empty list is shared by every instance and is what GetActiveStates returns.
    /// </summary>
    private static readonly IReadOnlyList<AbstractState> NoStates = new List<AbstractState>();

    protected readonly ResponseHolder<TResponse> ResponseHolder;

    /// <summary>
    /// Each event starts with an empty handler, so it can be raised without a null check.
    /// </summary>
    public event Action<TResponse?, TResponse?> ParamedEntering = delegate { };
    public event Action<TResponse?, TResponse?> ParamedEntered = delegate { };
    public event Action<TResponse?, TResponse?> ParamedExited = delegate { };

    public ResponseState(BaseState parent, string id, ResponseHolder<TResponse> responseHolder) : base(parent)
    {
        ResponseHolder = responseHolder;
        Id = id;
    }

    string IState<TResponse>.Id => Id;

    public TResponse? CurrentResponse => ResponseHolder.CurrentResponse;

    public TResponse? PreviousResponse => ResponseHolder.PreviousResponse;

    protected override void OnEntering(Event e)
    {
        base.OnEntering(e);
        // It is raised after the base step, so handlers see the responses the holder has at that
        // moment.
        ParamedEntering(CurrentResponse, PreviousResponse);
    }

    protected override void OnEntered(Event e)
    {
        base.OnEntered(e);
        ParamedEntered(CurrentResponse, PreviousResponse);
    }

    protected override void OnExit(Event e)
    {
        base.OnExit(e);
        ParamedExited(CurrentResponse, PreviousResponse);
    }

    public override IReadOnlyList<AbstractState> GetActiveStates()
    {
        return NoStates;
    }

    /// <summary>
    /// This override does nothing, so no triggered transition is handled inside this state.
    /// </summary>
    protected override void ProcessTriggeredTransitions(Event e, AbstractTransition transition)
    {
    }
}
