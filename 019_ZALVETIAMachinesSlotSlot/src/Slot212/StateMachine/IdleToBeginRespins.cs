/*
 * Transition from idle to the respins state, taken only for a spin response whose ReSpinCount is
 * above zero.
 */
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
using ReelsEngine.BaseGame.ReelNetAPI;
using Evtero.Fsm;

namespace ZALVETIA.Machines.Slot.Slot.Slot212.StateMachine
{
    class IdleToBeginRespins<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
    {
        public IdleToBeginRespins(AbstractState targetState, ResponseHolder<TResponse> responseHolder) : base(targetState, responseHolder)
        {
        }

        protected override bool ResponseEventTest(ReelsEngine.BaseGame.GameStateMachine.Events.ResponseEvent<TResponse> re)
        {
            // A ReSpinCount of zero or below fails the test, so the transition is not taken.
            return re.Response.ReSpinCount > 0;
        }
    }
}
