/*
 * Fires when restored free spins still carry respins, moving the state machine from free spin
 * recovery into respin recovery.
 */
using Evtero.Fsm;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.Events;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.RespinsSlot
{
    /// <summary>The free spins restored have respins left.</summary>
    public class FreeSpinRecoveryToRespinsRecovery<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
    {
        public FreeSpinRecoveryToRespinsRecovery(AbstractState targetState, ResponseHolder<TResponse> responseHolder)
            : base(targetState, responseHolder)
        {
        }

        protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
        {
            // There is no bonus, scatter or free spin check: a ReSpinCount of 1 or more fires.
            return re.Response.ReSpinCount > 0;
        }
    }
}
