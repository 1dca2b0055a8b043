namespace ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions;

using Evtero.Events;
using Evtero.Fsm;

using Events;
using Infra;

using ReelNetAPI;

/// <summary>
/// Taken on the player's stop; the stop is posted again so the reels stop at once.
/// </summary>
public class StopToImmediatelyStop<TResponse> : RepostResponseTransition<TResponse> where TResponse : SpinResponse
{
    public StopToImmediatelyStop(AbstractState targetState, ResponseHolder<TResponse> responseHolder) : base(targetState, responseHolder)
    {
    }

    protected override void RepostEvent()
    {
        ((BaseState)SourceState.Root).SendEvent(new StopEvent());
    }

    public override bool EventTest(Event e)
    {
        return e is StopEvent;
    }

    protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
    {
        return true;
    }
}
