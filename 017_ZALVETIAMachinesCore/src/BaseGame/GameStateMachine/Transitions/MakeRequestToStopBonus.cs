/*
 * Moves from the request state to stop-bonus whenever the response is a bonus. The other request
 * transitions shown that exclude bonus responses all test IsBonus false, so a bonus response never
 * matches them.
 */
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Events;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions.Infra;
using ZALVETIA.Machines.Core.ReelNetAPI;
using Evtero.Fsm;

namespace ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions;

public class MakeRequestToStopBonus<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
{
    public MakeRequestToStopBonus(AbstractState targetState, ResponseHolder<TResponse> responseHolder) : base(targetState, responseHolder)
    {
    }
    protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
    {
        // Bonus has the highest priority, take it away normally
        return re.Response.IsBonus;
    }
}
