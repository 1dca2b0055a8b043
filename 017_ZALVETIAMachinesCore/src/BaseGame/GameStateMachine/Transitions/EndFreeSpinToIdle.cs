/*
 * Leaves end free spin for idle only when the response is neither a bonus nor a scatter. Any
 * response carrying either flag fails this test, so another transition from this state has to take
 * it.
 */
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Events;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions.Infra;
using ZALVETIA.Machines.Core.ReelNetAPI;
using Evtero.Fsm;

namespace ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions;

public class EndFreeSpinToIdle<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
{
    public EndFreeSpinToIdle(AbstractState targetState, ResponseHolder<TResponse> responseHolder) : base(targetState, responseHolder)
    {
    }
    protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
    {
        return !re.Response.IsBonus && !re.Response.IsScatter;
    }
}
