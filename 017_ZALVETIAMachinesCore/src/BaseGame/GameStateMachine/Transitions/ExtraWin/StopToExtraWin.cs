namespace ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions.ExtraWin;

using Evtero.Events;
using Evtero.Fsm;

using Events;
using Infra;

using Conditions;

using ReelNetAPI;

/// <summary>
/// Taken when the extra win condition holds on a spin that the spin condition accepts (a regular
/// spin, given the current and the previous response).
/// </summary>
public class StopToExtraWin<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
{
    private readonly ICondition _extraWinCondition;
    private readonly ICondition<TResponse, TResponse> _spinCondition;

    public StopToExtraWin(AbstractState targetState, ResponseHolder<TResponse> responseHolder, ICondition extraWinCondition, ICondition<TResponse, TResponse> spinCondition)
        : base(targetState, responseHolder)
    {
        _extraWinCondition = extraWinCondition;
        _spinCondition = spinCondition;
    }

    protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
    {
        return _extraWinCondition.IsSatisfied() && _spinCondition.IsSatisfied(re.Response, PreviousResponse!);
    }
}
