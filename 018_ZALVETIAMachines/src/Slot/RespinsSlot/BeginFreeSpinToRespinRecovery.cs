/*
 * Fires the transition from free spins' begin into respin recovery on a response whose ReSpinCount
 * is above zero. Bonus, scatter and free spin flags are not checked.
 */
using Evtero.Fsm;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.Events;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.RespinsSlot
{
    /// <summary>Free spins began with respins left.</summary>
    public class BeginFreeSpinToRespinRecovery<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
    {
        public BeginFreeSpinToRespinRecovery(AbstractState targetState, ResponseHolder<TResponse> responseHolder)
            : base(targetState, responseHolder)
        {
        }

        protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
        {
            // Only the count is read: a count of 2 fires, and a count of 0 leaves the response to
            // other transitions.
            return re.Response.ReSpinCount > 0;
        }
    }
}
