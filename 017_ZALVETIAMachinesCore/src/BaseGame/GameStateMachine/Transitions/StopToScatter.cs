/*
 * Matches a response that has a scatter and no bonus, whatever its free spins.
 */
namespace ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions;

using Evtero.Events;
using Evtero.Fsm;

using Events;
using Infra;

using ReelNetAPI;

/// <summary>
/// Taken on a scatter without a bonus.
/// </summary>
public class StopToScatter<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
{
    public StopToScatter(AbstractState targetState, ResponseHolder<TResponse> responseHolder) : base(targetState, responseHolder)
    {
    }

    protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
    {
        // A response with both a bonus and a scatter fails here.
        return !re.Response.IsBonus && re.Response.IsScatter;
    }
}
