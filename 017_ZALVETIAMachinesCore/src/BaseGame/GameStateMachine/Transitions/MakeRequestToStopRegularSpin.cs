using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Events;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions.Infra;
using ZALVETIA.Machines.Core.ReelNetAPI;
using Evtero.Fsm;

namespace ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions;

/// <summary>
/// Needs a previous response: when it is null the lifted comparison is false, so the first spin
/// never takes this transition.
/// </summary>
public class MakeRequestToStopRegularSpin<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
{
    public MakeRequestToStopRegularSpin(AbstractState targetState, ResponseHolder<TResponse> responseHolder) : base(targetState, responseHolder)
    {
    }
    protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
    {
        // Make sure the response contains neither bonus nor scatter nor free spins, and the previous response had no free spins
        return !re.Response.IsBonus && !re.Response.IsScatter && re.Response.FreeSpins.Count == 0 && PreviousResponse?.FreeSpins.Count == 0;
    }
}
