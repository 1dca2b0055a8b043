namespace ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions;

using Evtero.Events;
using Evtero.Fsm;

using Events;
using Infra;

using ReelNetAPI;

/// <summary>
/// Taken when the free spins have just run out and the response brings no bonus or scatter, or,
/// when a condition is given, when it holds for the current and the previous response.
/// </summary>
public class StopToEndFreeSpin<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
{
    private readonly Conditions.IResponseCondition<TResponse>? _condition;

    public StopToEndFreeSpin(AbstractState targetState, ResponseHolder<TResponse> responseHolder, Conditions.IResponseCondition<TResponse>? condition = null)
        : base(targetState, responseHolder)
    {
        _condition = condition;
    }

    protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
    {
        if (_condition != null)
        {
            return _condition.IsSatisfied(re.Response, PreviousResponse!);
        }

        return !re.Response.IsBonus
            && !re.Response.IsScatter
            && re.Response.FreeSpins.Count == 0
            && PreviousResponse != null && PreviousResponse.FreeSpins.Count > 0;
    }
}
