namespace ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions.Infra;

using Evtero.Events;
using Evtero.Fsm;

using Events;

using ReelNetAPI;

/// <summary>
/// A response transition that, once finished, sends the current response again from the root,
/// so the state it enters decides on it (see RepostEvent).
/// </summary>
public abstract class RepostResponseTransition<TResponse> : RepostTransition, IResponseTransition<TResponse> where TResponse : SpinResponse
{
    private readonly ResponseHolder<TResponse> _responseHolder;

    protected RepostResponseTransition(AbstractState targetState, ResponseHolder<TResponse> responseHolder) : base(targetState)
    {
        _responseHolder = responseHolder;
    }

    public TResponse? CurrentResponse => _responseHolder.CurrentResponse;

    public TResponse? PreviousResponse => _responseHolder.PreviousResponse;

    /// <summary>
    /// Posted at once where the state entered has no enter action running; else as that action (its worker) ends, where the
    /// state is still the one active (its own response may have moved on already): posted at once, its ways out would cut it short.
    /// </summary>
    protected override void RepostEvent()
    {
        var (target, entering) = (TargetState, TargetState.EnterAction);
        if (entering == null || entering.IsDone)
        {
            Post();
            return;
        }

        void OnDone()
        {
            entering.Done -= OnDone;
            if (target.Status == StateStatus.Entered && System.Linq.Enumerable.Contains(target.ParentState.GetActiveStates(), target))
                Post();
        }
        entering.Done += OnDone;
    }

    private void Post() => ((BaseState)SourceState.Root).SendEvent(new ResponseEvent<TResponse>(CurrentResponse!));

    public override bool EventTest(Event e)
    {
        return e is ResponseEvent<TResponse> re && ResponseEventTest(re);
    }

    protected abstract bool ResponseEventTest(ResponseEvent<TResponse> re);
}
