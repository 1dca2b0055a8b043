/*
 * Moves from init to scatter whenever the response is a scatter. InitToIdle requires IsScatter
 * false, so a scatter response never matches it.
 */
namespace ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions;

using Evtero.Fsm;

using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Events;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions.Infra;
using ZALVETIA.Machines.Core.ReelNetAPI;

public class InitToScatter<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
{
    public InitToScatter(AbstractState targetState, ResponseHolder<TResponse> responseHolder) : base(targetState, responseHolder)
    {
    }
    protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
    {
        return re.Response.IsScatter;
    }
}
