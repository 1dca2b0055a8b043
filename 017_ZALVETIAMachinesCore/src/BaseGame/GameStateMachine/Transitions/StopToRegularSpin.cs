namespace ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions;

using Evtero.Events;
using Evtero.Fsm;

using Events;
using Infra;

using ReelNetAPI;

/// <summary>
/// Taken on a plain spin: no bonus, no scatter, and no free spins now or before.
/// </summary>
public class StopToRegularSpin<TResponse> : RepostResponseTransition<TResponse> where TResponse : SpinResponse
{
    public StopToRegularSpin(AbstractState targetState, ResponseHolder<TResponse> responseHolder) : base(targetState, responseHolder)
    {
    }

    protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
    {
        return !re.Response.IsBonus
            && !re.Response.IsScatter
            && re.Response.FreeSpins.Count == 0
            && (PreviousResponse == null || PreviousResponse.FreeSpins.Count == 0);
    }
}
