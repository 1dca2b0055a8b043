/*
 * Moves from InitGame to RespinRecovery when reel 2 shows icon 15 and there are no free spins at
 * all, neither pending nor counted in TotalFreeSpins.
 */
using Evtero.Fsm;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.Events;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;

namespace ZALVETIA.Machines.Slot.Slot.Slot83.Respin.Transitions
{
    internal class MagicShowInitToRespinRecovery<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
    {
        public MagicShowInitToRespinRecovery(AbstractState targetState, ResponseHolder<TResponse> responseHolder) : base(targetState, responseHolder)
        {}

        protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
        {
            // A response with TotalFreeSpins above zero fails here even when its list is empty.
            return MagicShowUtils.IsNeedRunCloning(re.Response) && re.Response.FreeSpins.Count == 0 && re.Response.TotalFreeSpins == 0;
        }
    }
}
