/*
 * Matches on ReSpinCount alone and, as its repost step, sends a SpinEvent to the root of the
 * source state's tree rather than to the source state.
 */
namespace ZALVETIA.Machines.Slot.RespinsSlot.Transitions;

using Evtero.Fsm;

using ZALVETIA.Machines.Core.BaseGame.GameStateMachine;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Events;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions.Infra;
using ZALVETIA.Machines.Core.ReelNetAPI;

/// <summary>Re-spins resumed: the next re-spin is spun. A spin is posted, so the re-spin starts without input.</summary>
public class RespinsRecoveryToRespin<TResponse> : RepostResponseTransition<TResponse> where TResponse : SpinResponse
{
    public RespinsRecoveryToRespin(AbstractState targetState, ResponseHolder<TResponse> responseHolder) : base(targetState, responseHolder)
    {
    }

    /// <summary>
    /// The root must be a BaseState; any other type makes the cast throw InvalidCastException.
    /// </summary>
    protected override void RepostEvent()
    {
        ((BaseState)SourceState.Root).SendEvent(new SpinEvent());
    }

    protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
    {
        // The bonus and scatter flags and PreviousResponse are not read here.
        return re.Response.ReSpinCount > 0;
    }
}
