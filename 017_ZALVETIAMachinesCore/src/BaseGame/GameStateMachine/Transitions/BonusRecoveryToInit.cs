/*
 * Leaves bonus recovery for the init state when the response is not a bonus, the exact opposite of
 * BonusRecoveryToBonus. It reposts through the RepostResponseTransition base, and RepostEvent is
 * not overridden here.
 */
namespace ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions;

using Evtero.Fsm;
using Evtero.Events;

using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Events;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions.Infra;
using ZALVETIA.Machines.Core.ReelNetAPI;

public class BonusRecoveryToInit<TResponse> : RepostResponseTransition<TResponse> where TResponse : SpinResponse
{
    public BonusRecoveryToInit(AbstractState targetState, ResponseHolder<TResponse> responseHolder) : base(targetState, responseHolder)
    {
    }
    protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
    {
        return !re.Response.IsBonus;
    }
}
