/*
 * Matches any response that still holds re-spins, so the start of free spins goes on to re-spin
 * recovery; the bonus, scatter and free-spin fields and PreviousResponse are not read.
 */
namespace ZALVETIA.Machines.Slot.RespinsSlot.Transitions;

using Evtero.Fsm;

using ZALVETIA.Machines.Core.BaseGame.GameStateMachine;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Events;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions.Infra;
using ZALVETIA.Machines.Core.ReelNetAPI;

/// <summary>Free spins begun on a spin that leaves re-spins to play: their recovery.</summary>
public class BeginFreeSpinToRespinRecovery<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
{
    public BeginFreeSpinToRespinRecovery(AbstractState targetState, ResponseHolder<TResponse> responseHolder) : base(targetState, responseHolder)
    {
    }

    protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
    {
        // ReSpinCount 0 fails, while 1 or more passes, even with IsScatter true.
        return re.Response.ReSpinCount > 0;
    }
}
