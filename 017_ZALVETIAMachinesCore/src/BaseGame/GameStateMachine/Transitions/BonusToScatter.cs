/*
 * Moves from bonus to scatter whenever the response is a scatter. The other bonus exits that test
 * free spins or a regular spin all require IsScatter false, so a scatter never matches them.
 */
namespace ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions;

using Evtero.Fsm;

using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Events;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions.Infra;
using ZALVETIA.Machines.Core.ReelNetAPI;

public class BonusToScatter<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
{
    public BonusToScatter(AbstractState targetState, ResponseHolder<TResponse> responseHolder) : base(targetState, responseHolder)
    {
    }
    protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
    {
        return re.Response.IsScatter;
    }
}
