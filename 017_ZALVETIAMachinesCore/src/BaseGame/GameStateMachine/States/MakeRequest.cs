namespace ZALVETIA.Machines.Core.BaseGame.GameStateMachine.States;

using Evtero.Events;
using Evtero.Fsm;

using Events;

using ReelNetAPI;

/// <summary>
/// Sends the spin request on entering; the state counts as entered once the response is pushed
/// into the holder, and the response is then sent from the root.
/// </summary>
public class MakeRequest<TResponse> : ResponseState<TResponse> where TResponse : SpinResponse
{
    private readonly ISpinRequestor<TResponse> _requestor;

    public MakeRequest(BaseState parent, ISpinRequestor<TResponse> requestor, ResponseHolder<TResponse> responseHolder, string id)
        : base(parent, id, responseHolder)
    {
        _requestor = requestor;
    }

    protected override void OnEntered(Event e)
    {
        DoRequest(e);
    }

    private async void DoRequest(Event e)
    {
        var response = await _requestor.DoRequest();
        if (response == null)
        {
            return;
        }

        ResponseHolder.PushResponse(response);
        base.OnEntered(e);
        ((BaseState)Root).SendEvent(new ResponseEvent<TResponse>(response));
    }
}
