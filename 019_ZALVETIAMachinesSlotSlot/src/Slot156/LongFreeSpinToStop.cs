/*
 * Unconditional response transition that Slot156GameStateMachine attaches to the LongFreeSpin
 * state with Stop as its target, so the machine leaves LongFreeSpin on the response event it
 * receives there.
 */
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
using Evtero.Fsm;
using Evtero.Components;
using ReelsEngine.BaseGame.GameStateMachine.Events;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot156
{
    /// <summary>
    /// Transition from my state to stop
    /// </summary>
    internal class LongFreeSpinToStop<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
    {
        public LongFreeSpinToStop(AbstractState targetState, ResponseHolder<TResponse> responseHolder) : base(targetState, responseHolder)
        {
        }

        protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
        {
            // The response is not checked, so any event passes.
            return true;
        }
    }
}
