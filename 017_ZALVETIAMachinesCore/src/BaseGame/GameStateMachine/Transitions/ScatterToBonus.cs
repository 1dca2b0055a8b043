/*
 * Moves from scatter to bonus whenever the response is a bonus. ScatterToEndFreespin,
 * ScatterToFreeSpin and ScatterToRegularSpin all require IsBonus false, so a bonus response never
 * matches them.
 */
namespace ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions;

using Evtero.Fsm;

using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Events;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions.Infra;
using ZALVETIA.Machines.Core.ReelNetAPI;

public class ScatterToBonus<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
{
    public ScatterToBonus(AbstractState targetState, ResponseHolder<TResponse> responseHolder) : base(targetState, responseHolder)
    {
    }
    protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
    {
        return re.Response.IsBonus;
    }
}
