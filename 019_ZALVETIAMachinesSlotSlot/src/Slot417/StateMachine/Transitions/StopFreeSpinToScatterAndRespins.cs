namespace ZALVETIA.Machines.Slot.Slot.Slot417.StateMachine.Transitions;

using Evtero.Fsm;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Events;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions.Infra;
using ZALVETIA.Machines.Core.ReelNetAPI;

/// <summary>
/// Stop to Scatter for a free spin that begins re-spins (the scatter's stop shows its lines before the re-spins
/// begin).
/// </summary>
public class StopFreeSpinToScatterAndRespins<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
{
    public StopFreeSpinToScatterAndRespins(AbstractState targetState, ResponseHolder<TResponse> responseHolder) : base(targetState, responseHolder)
    {
    }

    protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
    {
        return !re.Response.IsBonus
            && !re.Response.IsScatter
            && re.Response.TotalFreeSpins > 0
            && re.Response.ReSpinCount > 0
            && (PreviousResponse == null || PreviousResponse.ReSpinCount == 0);
    }
}
