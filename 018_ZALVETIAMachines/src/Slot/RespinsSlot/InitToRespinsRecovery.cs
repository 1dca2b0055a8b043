/*
 * Fires from the init state into respin recovery when the restored response has respins left, no
 * bonus and no free spins.
 */
using Evtero.Fsm;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.Events;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.RespinsSlot
{
    /// <summary>The game restored has respins left (outside free spins).</summary>
    public class InitToRespinsRecovery<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
    {
        public InitToRespinsRecovery(AbstractState targetState, ResponseHolder<TResponse> responseHolder)
            : base(targetState, responseHolder)
        {
        }

        protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
        {
            // The free spins must be empty. A response with both respins and free spins left is
            // not taken here, and FreeSpinRecoveryToRespinsRecovery handles respins within
            // restored free spins.
            return re.Response.ReSpinCount > 0 && !re.Response.IsBonus && re.Response.FreeSpins.Count == 0;
        }
    }
}
