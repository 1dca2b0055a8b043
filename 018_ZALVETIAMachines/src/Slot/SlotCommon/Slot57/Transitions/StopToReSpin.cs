/*
 * Builds a response transition whose test needs three conditions on the spin response; the target
 * state and response holder are forwarded to the base type without change.
 */
using Evtero.Fsm;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.Events;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.SlotCommon.Slot57.Transitions
{
    /// <summary>A stopped fall whose evaluation goes on asks for the next one.</summary>
    class StopToReSpin<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
    {
        public StopToReSpin(AbstractState targetState, ResponseHolder<TResponse> responseHolder)
            : base(targetState, responseHolder)
        {
        }

        protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
        {
            // E.g. a scatter response with ProceedEvaluation true fails; one with neither bonus
            // nor scatter and ProceedEvaluation true passes.
            return !re.Response.IsBonus && !re.Response.IsScatter && re.Response.ProceedEvaluation;
        }
    }
}
