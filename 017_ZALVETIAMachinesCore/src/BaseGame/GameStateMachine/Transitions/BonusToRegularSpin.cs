/*
 * Moves from bonus to regular spin when nothing follows: no scatter, no free spins now, and none
 * before. A missing previous response counts as none. For example, previous with 3 free spins and
 * current with 0 fails here and matches BonusToEndFreeSpin.
 */
namespace ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions;

using Evtero.Fsm;
using Evtero.Events;

using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Events;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions.Infra;
using ZALVETIA.Machines.Core.ReelNetAPI;

public class BonusToRegularSpin<TResponse> : RepostResponseTransition<TResponse> where TResponse : SpinResponse
{
    public BonusToRegularSpin(AbstractState targetState, ResponseHolder<TResponse> responseHolder) : base(targetState, responseHolder)
    {
    }
    protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
    {
        return !re.Response.IsScatter && (PreviousResponse == null || PreviousResponse.FreeSpins.Count == 0) && re.Response.FreeSpins.Count == 0;
    }
}
