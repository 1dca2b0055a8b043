/*
 * Moves from init to free-spin recovery when the response has free spins, is not a bonus and does
 * not start a new series, meaning a series already under way is resumed. A starting series goes to
 * InitToBeginFreeSpin.
 */
namespace ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions;

using Evtero.Fsm;
using Evtero.Events;

using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Events;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions.Infra;
using ZALVETIA.Machines.Core.ReelNetAPI;

public class InitToFreeSpinRecovery<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
{
    public InitToFreeSpinRecovery(AbstractState targetState, ResponseHolder<TResponse> responseHolder) : base(targetState, responseHolder)
    {
    }
    protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
    {
        return re.Response.FreeSpins.Count > 0 && !re.Response.IsBonus && !re.Response.FreeSpins.IsBegin;
    }
}
