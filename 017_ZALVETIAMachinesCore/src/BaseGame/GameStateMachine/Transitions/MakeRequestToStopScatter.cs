/*
 * Moves from the request state to stop-scatter when the response is a scatter and not a bonus. A
 * response with both flags set fails here and matches MakeRequestToStopBonus.
 */
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Events;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions.Infra;
using ZALVETIA.Machines.Core.ReelNetAPI;
using Evtero.Fsm;

namespace ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions;

public class MakeRequestToStopScatter<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
{
    public MakeRequestToStopScatter(AbstractState targetState, ResponseHolder<TResponse> responseHolder) : base(targetState, responseHolder)
    {
    }
    protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
    {
        // Scatter has less priority than the Bonus
        return !re.Response.IsBonus && re.Response.IsScatter;
    }
}
