/*
 * Moves from immediate stop to stop. The EventTest override accepts a StopEvent regardless of
 * response, and ResponseEventTest accepts any response, so the response content plays no part in
 * this override.
 */
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Events;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions.Infra;
using ZALVETIA.Machines.Core.ReelNetAPI;
using Evtero.Events;
using Evtero.Fsm;

namespace ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions;

public class ImmediatelyStopToStop<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
{
    public ImmediatelyStopToStop(AbstractState targetState, ResponseHolder<TResponse> responseHolder) : base(targetState, responseHolder)
    {
    }
    /// <summary>
    /// Replaces the base event test entirely, so only the event type decides.
    /// </summary>
    public override bool EventTest(Event e)
    {
        return e is StopEvent;
    }
    protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
    {
        return true;
    }
}
