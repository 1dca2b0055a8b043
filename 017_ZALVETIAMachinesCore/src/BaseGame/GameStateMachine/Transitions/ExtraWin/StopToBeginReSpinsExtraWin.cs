namespace ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions.ExtraWin;

using Evtero.Fsm;

using Infra;

using Conditions;

using ReelNetAPI;

/// <summary>
/// Taken when the extra win condition holds on a spin that begins re-spins (the spin condition, given the current
/// and the previous response): the extra win shows before the re-spins begin.
/// </summary>
public class StopToBeginReSpinsExtraWin<TResponse> : StopToExtraWin<TResponse> where TResponse : SpinResponse
{
    public StopToBeginReSpinsExtraWin(AbstractState targetState, ResponseHolder<TResponse> responseHolder, ICondition extraWinCondition, ICondition<TResponse, TResponse> spinCondition)
        : base(targetState, responseHolder, extraWinCondition, spinCondition)
    {
    }
}
