/*
 * Moves from the request state to stop-begin-free-spin when a free-spin series starts and the
 * response is neither a bonus nor a scatter. Only IsBegin is checked here, not the free-spin
 * count. For example, IsBonus true with IsBegin true fails here and matches
 * MakeRequestToStopBonus.
 */
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Events;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions.Infra;
using ZALVETIA.Machines.Core.ReelNetAPI;
using Evtero.Fsm;

namespace ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions;

public class MakeRequestToStopBeginFreeSpin<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
{
    public MakeRequestToStopBeginFreeSpin(AbstractState targetState, ResponseHolder<TResponse> responseHolder) : base(targetState, responseHolder)
    {
    }
    protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
    {
        /// bonus has priority over free spin
        /// scatter has priority over free spin
        return !re.Response.IsBonus && !re.Response.IsScatter && re.Response.FreeSpins.IsBegin;
    }
}
