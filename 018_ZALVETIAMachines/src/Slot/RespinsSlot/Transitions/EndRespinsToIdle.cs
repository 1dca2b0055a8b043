/*
 * Returns to idle when re-spins end outside free spins: the response is neither bonus nor scatter,
 * it has no free spins, and PreviousResponse, if there is one, has none.
 */
namespace ZALVETIA.Machines.Slot.RespinsSlot.Transitions;

using Evtero.Fsm;

using ZALVETIA.Machines.Core.BaseGame.GameStateMachine;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Events;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions.Infra;
using ZALVETIA.Machines.Core.ReelNetAPI;

/// <summary>Re-spins ended outside free spins: back to idle.</summary>
public class EndRespinsToIdle<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
{
    public EndRespinsToIdle(AbstractState targetState, ResponseHolder<TResponse> responseHolder) : base(targetState, responseHolder)
    {
    }

    protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
    {
        // Example: FreeSpins.Count 0 after a PreviousResponse at 2 fails; 0 after a null
        // PreviousResponse passes.
        return !re.Response.IsBonus && !re.Response.IsScatter && re.Response.FreeSpins.Count == 0 && (PreviousResponse == null || PreviousResponse.FreeSpins.Count == 0);
    }
}
