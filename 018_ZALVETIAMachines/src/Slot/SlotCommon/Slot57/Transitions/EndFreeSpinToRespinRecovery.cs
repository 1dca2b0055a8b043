/*
 * Builds a response transition whose constructor hands the target state and response holder
 * straight to the base type; the only logic of its own is the test below on the event's spin
 * response.
 */
using Evtero.Fsm;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.Events;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.SlotCommon.Slot57.Transitions
{
    /// <summary>Free spins ended in the middle of falls.</summary>
    class EndFreeSpinToRespinRecovery<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
    {
        public EndFreeSpinToRespinRecovery(AbstractState targetState, ResponseHolder<TResponse> responseHolder)
            : base(targetState, responseHolder)
        {
        }

        protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
        {
            // True exactly when ProceedEvaluation is set; no other field of the response is read.
            return re.Response.ProceedEvaluation;
        }
    }
}
