/*
 * Moves from bonus to end free spin when the response has no scatter and no free spins but the
 * previous response had some. With no previous response the test is false. It is the counterpart
 * of BonusToRegularSpin, which requires that the previous response had no free spins.
 */
namespace ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions;

using Evtero.Fsm;

using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Events;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions.Infra;
using ZALVETIA.Machines.Core.ReelNetAPI;

public class BonusToEndFreeSpin<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
{
    public BonusToEndFreeSpin(AbstractState targetState, ResponseHolder<TResponse> responseHolder) : base(targetState, responseHolder)
    {
    }
    protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
    {
        return !re.Response.IsScatter && PreviousResponse != null && PreviousResponse.FreeSpins.Count > 0 && re.Response.FreeSpins.Count == 0;
    }
}
