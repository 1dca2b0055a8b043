/*
 * When the reels stop, matches a spin that opens re-spins: no bonus, no scatter, ReSpinCount above
 * 0, and PreviousResponse null or at 0.
 */
namespace ZALVETIA.Machines.Slot.RespinsSlot.Transitions;

using Evtero.Fsm;

using ZALVETIA.Machines.Core.BaseGame.GameStateMachine;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Events;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions.Infra;
using ZALVETIA.Machines.Core.ReelNetAPI;

/// <summary>The stopped spin began re-spins.</summary>
public class StopToBeginRespins<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
{
    public StopToBeginRespins(AbstractState targetState, ResponseHolder<TResponse> responseHolder) : base(targetState, responseHolder)
    {
    }

    protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
    {
        // Example: 2 after a null PreviousResponse passes; 2 after 1 fails.
        return !re.Response.IsBonus && !re.Response.IsScatter && re.Response.ReSpinCount > 0 && (PreviousResponse == null || PreviousResponse.ReSpinCount == 0);
    }
}
