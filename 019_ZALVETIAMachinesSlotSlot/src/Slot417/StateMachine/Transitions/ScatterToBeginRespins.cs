namespace ZALVETIA.Machines.Slot.Slot.Slot417.StateMachine.Transitions;

using Evtero.Fsm;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Events;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions.Infra;
using ZALVETIA.Machines.Core.ReelNetAPI;

/// <summary>
/// Scatter to BeginRespins: taken on the response event that entering Scatter sends, when the spin began re-spins.
/// </summary>
public class ScatterToBeginRespins<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
{
    public ScatterToBeginRespins(AbstractState targetState, ResponseHolder<TResponse> responseHolder) : base(targetState, responseHolder)
    {
    }

    protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
    {
        return !re.Response.IsBonus && re.Response.ReSpinCount > 0;
    }
}
