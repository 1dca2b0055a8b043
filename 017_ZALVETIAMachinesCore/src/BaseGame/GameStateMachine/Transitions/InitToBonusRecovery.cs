/*
 * Moves from init to bonus recovery whenever the response is a bonus. Both init free-spin
 * transitions require IsBonus false, so a bonus response never matches them.
 */
namespace ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions;

using Evtero.Fsm;
using Evtero.Events;

using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Events;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions.Infra;
using ZALVETIA.Machines.Core.ReelNetAPI;

public class InitToBonusRecovery<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
{
    public InitToBonusRecovery(AbstractState targetState, ResponseHolder<TResponse> responseHolder) : base(targetState, responseHolder)
    {
    }
    protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
    {
        return re.Response.IsBonus;
    }
}
