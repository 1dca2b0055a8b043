/*
 * Moves from stop to bonus whenever the response is a bonus. StopToBeginFreeSpin requires IsBonus
 * false, so a bonus response never matches it.
 */
namespace ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions;

using Evtero.Fsm;

using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Events;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions.Infra;
using ZALVETIA.Machines.Core.ReelNetAPI;

public class StopToBonus<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
{
    public StopToBonus(AbstractState targetState, ResponseHolder<TResponse> responseHolder) : base(targetState, responseHolder)
    {
    }
    protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
    {
        return re.Response.IsBonus;
    }
}
