/*
 * Sends the end of free spins to re-spin recovery whenever the response still reports re-spins;
 * the free-spin count, the bonus and scatter flags and PreviousResponse are ignored.
 */
namespace ZALVETIA.Machines.Slot.RespinsSlot.Transitions;

using Evtero.Fsm;

using ZALVETIA.Machines.Core.BaseGame.GameStateMachine;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Events;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions.Infra;
using ZALVETIA.Machines.Core.ReelNetAPI;

/// <summary>Free spins ended with re-spins left to play: their recovery.</summary>
public class EndFreeSpinToRespinRecovery<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
{
    public EndFreeSpinToRespinRecovery(AbstractState targetState, ResponseHolder<TResponse> responseHolder) : base(targetState, responseHolder)
    {
    }

    protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
    {
        // ReSpinCount 0 fails, and 1 or more passes, whatever FreeSpins.Count is.
        return re.Response.ReSpinCount > 0;
    }
}
