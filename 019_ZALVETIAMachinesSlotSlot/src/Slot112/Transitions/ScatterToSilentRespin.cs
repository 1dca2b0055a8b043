/*
 * Moves the game state machine to its target state on a spin response event, but only when the
 * response is not a bonus and its ProceedEvaluation is set; the base ResponseTransition wires in
 * the target state and response holder.
 */
using Evtero.Fsm;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.Events;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot112.Transitions
{
    /// <summary>A scatter's answer whose evaluation goes on (no bonus): the next spin is asked silently.</summary>
    internal class ScatterToSilentRespin<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
    {
        public ScatterToSilentRespin(AbstractState targetState, ResponseHolder<TResponse> responseHolder)
            : base(targetState, responseHolder)
        {
        }

        protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
        {
            // Unlike StopToSilentRespin's test, IsScatter is not checked here, so a scatter
            // response also passes.
            return !re.Response.IsBonus && re.Response.ProceedEvaluation;
        }
    }
}
