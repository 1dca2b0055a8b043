/*
 * Moves from FreeSpinRecovery to RespinRecovery when reel 2 shows icon 15 and free spins remain in
 * the list or TotalFreeSpins is above zero.
 */
using Evtero.Fsm;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.Events;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;

namespace ZALVETIA.Machines.Slot.Slot.Slot83.Respin.Transitions
{
    internal class MagicShowFreespinRecoveryToRespinRecovery<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
    {
        public MagicShowFreespinRecoveryToRespinRecovery(AbstractState targetState, ResponseHolder<TResponse> responseHolder) : base(targetState, responseHolder)
        {}

        protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
        {
            // For example, an empty FreeSpins list with a TotalFreeSpins of 5 still passes.
            return MagicShowUtils.IsNeedRunCloning(re.Response) && (re.Response.FreeSpins.Count > 0 || re.Response.TotalFreeSpins > 0);
        }
    }
}
