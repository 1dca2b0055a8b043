namespace ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions.Infra;

using Evtero.Events;
using Evtero.Fsm;

using Events;

using ReelNetAPI;

/// <summary>
/// A response transition that, once finished, sends the current response again from the root,
/// so the state it enters decides on it at once.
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

    protected override void RepostEvent()
    {
        ((BaseState)SourceState.Root).SendEvent(new ResponseEvent<TResponse>(CurrentResponse!));
    }

    public override bool EventTest(Event e)
    {
        return e is ResponseEvent<TResponse> re && ResponseEventTest(re);
    }

    protected abstract bool ResponseEventTest(ResponseEvent<TResponse> re);
}
