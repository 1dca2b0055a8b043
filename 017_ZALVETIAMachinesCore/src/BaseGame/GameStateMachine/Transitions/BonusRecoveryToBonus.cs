/*
 * Leaves bonus recovery for the bonus state when the response is flagged as a bonus.
 * BonusRecoveryToInit uses the opposite test, so for a given response exactly one of the two
 * matches.
 */
namespace ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions;

using Evtero.Fsm;

using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Events;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions.Infra;
using ZALVETIA.Machines.Core.ReelNetAPI;

public class BonusRecoveryToBonus<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
{
    public BonusRecoveryToBonus(AbstractState targetState, ResponseHolder<TResponse> responseHolder) : base(targetState, responseHolder)
    {
    }
    protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
    {
        return re.Response.IsBonus;
    }
}
