namespace ZALVETIA.Machines.Core.BaseGame.GameStateMachine.States;

using Evtero.Events;
using Evtero.Fsm;

using Events;

using ReelNetAPI;

/// <summary>
/// The reels stopping; leaving it to stop them at once does not count as leaving the stop.
/// </summary>
public class StopState<TResponse> : ResponseState<TResponse> where TResponse : SpinResponse
{
    public StopState(BaseState parent, string id, ResponseHolder<TResponse> responseHolder) : base(parent, id, responseHolder)
    {
    }

    protected override void OnExit(Event e)
    {
        if (!(e is StopEvent))
        {
            base.OnExit(e);
        }
    }
}
