/*
 * Moves from stop to begin free spin when a free-spin series starts and the response is neither a
 * bonus nor a scatter. The test checks IsBegin, not the free-spin count.
 */
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Events;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions.Infra;
using ZALVETIA.Machines.Core.ReelNetAPI;
using Evtero.Fsm;

namespace ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions;

public class StopToBeginFreeSpin<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
{
    public StopToBeginFreeSpin(AbstractState targetState, ResponseHolder<TResponse> responseHolder) : base(targetState, responseHolder)
    {
    }

    protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
    {
        return !re.Response.IsBonus && !re.Response.IsScatter && re.Response.FreeSpins.IsBegin;
    }
}
