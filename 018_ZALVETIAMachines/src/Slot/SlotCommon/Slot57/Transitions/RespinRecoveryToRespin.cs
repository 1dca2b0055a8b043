/*
 * Builds a response transition to the state it is given; the constructor only forwards the target
 * state and response holder to the base type, and the test checks one flag of the spin response.
 */
using Evtero.Fsm;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.Events;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.SlotCommon.Slot57.Transitions
{
    /// <summary>A restored game whose evaluation goes on asks for the next fall.</summary>
    class RespinRecoveryToRespin<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
    {
        public RespinRecoveryToRespin(AbstractState targetState, ResponseHolder<TResponse> responseHolder)
            : base(targetState, responseHolder)
        {
        }

        protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
        {
            // Passes when ProceedEvaluation is true; the bonus and scatter flags do not affect the
            // answer.
            return re.Response.ProceedEvaluation;
        }
    }
}
