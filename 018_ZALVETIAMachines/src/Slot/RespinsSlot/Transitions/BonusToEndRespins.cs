/*
 * Selects the answer after a bonus that closes a re-spin series: no re-spins remain, the response
 * is not a scatter, and PreviousResponse still had some.
 */
namespace ZALVETIA.Machines.Slot.RespinsSlot.Transitions;

using Evtero.Fsm;

using ZALVETIA.Machines.Core.BaseGame.GameStateMachine;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Events;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions.Infra;
using ZALVETIA.Machines.Core.ReelNetAPI;

/// <summary>A bonus that ended the re-spins.</summary>
public class BonusToEndRespins<TResponse> : RepostResponseTransition<TResponse> where TResponse : SpinResponse
{
    public BonusToEndRespins(AbstractState targetState, ResponseHolder<TResponse> responseHolder) : base(targetState, responseHolder)
    {
    }

    protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
    {
        // Example: ReSpinCount 0 after a PreviousResponse at 1 passes; with a null
        // PreviousResponse it fails.
        return !re.Response.IsScatter && re.Response.ReSpinCount == 0 && PreviousResponse != null && PreviousResponse.ReSpinCount > 0;
    }
}
