/*
 * Each event is checked by type first: only a ResponseEvent<TResponse> reaches the derived test.
 * The current and previous responses are read from the shared holder each time they are asked for.
 */
namespace ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions.Infra;

using Evtero.Events;
using Evtero.Fsm;

using Events;

using ReelNetAPI;

/// <summary>
/// Taken on a response event of its response type that the derived test accepts.
/// </summary>
public abstract class ResponseTransition<TResponse> : TransitionBase, IResponseTransition<TResponse> where TResponse : SpinResponse
{
    private readonly ResponseHolder<TResponse> _responseHolder;

    protected ResponseTransition(AbstractState targetState, ResponseHolder<TResponse> responseHolder) : base(targetState)
    {
        _responseHolder = responseHolder;
    }

    public TResponse? CurrentResponse => _responseHolder.CurrentResponse;

    public TResponse? PreviousResponse => _responseHolder.PreviousResponse;

    public override bool EventTest(Event e)
    {
        // Any other event, such as a StopEvent, fails here without calling ResponseEventTest.
        return e is ResponseEvent<TResponse> re && ResponseEventTest(re);
    }

    protected abstract bool ResponseEventTest(ResponseEvent<TResponse> re);
}
