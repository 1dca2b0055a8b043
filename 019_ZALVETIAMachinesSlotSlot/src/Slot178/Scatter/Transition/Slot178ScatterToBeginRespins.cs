/*
 * Transition chosen only for the response that starts a run of re-spins, not for one that
 * continues a run.
 */
using Evtero.Fsm;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.Events;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot178.Scatter.Transition
{
    /// <summary>The scatter's spin began re-spins (none were running before it).</summary>
    public class Slot178ScatterToBeginRespins<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
    {
        public Slot178ScatterToBeginRespins(AbstractState targetState, ResponseHolder<TResponse> responseHolder)
            : base(targetState, responseHolder)
        {
        }

        protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
        {
            // For example, ReSpinCount 3 with no previous response, or after one with 0, passes.
            // After a previous count of 2 it fails, and a bonus response never passes.
            return !re.Response.IsBonus && re.Response.ReSpinCount > 0 && (PreviousResponse == null || PreviousResponse.ReSpinCount == 0);
        }
    }
}
