namespace ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions.ExtraWin;

using Evtero.Fsm;

using Conditions;

using Events;

using Infra;

using ReelNetAPI;

/// <summary>
/// Taken at the end of the free spins when the extra win condition holds.
/// </summary>
public class EndOfFreeSpinExtraWinTransition<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
{
    private readonly ICondition _extraWinCondition;

    public EndOfFreeSpinExtraWinTransition(AbstractState targetState, ResponseHolder<TResponse> responseHolder, ICondition extraWinCondition)
        : base(targetState, responseHolder)
    {
        _extraWinCondition = extraWinCondition;
    }

    protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
    {
        return _extraWinCondition.IsSatisfied();
    }
}
