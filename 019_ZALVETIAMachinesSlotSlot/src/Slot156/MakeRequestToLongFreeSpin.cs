/*
 * Response transition on the MakeRequest state that moves the machine into LongFreeSpin on the
 * response that ends a run of free spins.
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
    /// Transition from spin to my state
    /// </summary>
    internal class MakeRequestToLongFreeSpin<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
    {
        public MakeRequestToLongFreeSpin(AbstractState targetState, ResponseHolder<TResponse> responseHolder) : base(targetState, responseHolder)
        {
        }

        protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
        {
            // True only when the previous response still had free spins and the new one has none.
            // For example, previous 1 and current 0 gives true, while 0 and 0, or 2 and 1, give
            // false.
            return re.Response.FreeSpins.Count == 0 && PreviousResponse.FreeSpins.Count > 0;
        }
    }
}
