/*
 * Moves from BeginFreeSpins to RespinRecovery when the response shows icon 15 on reel 2 and has at
 * least one pending free spin. RepostEvent then sends a fresh SpinEvent to the source state.
 */
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.Events;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot83.Respin.Transitions
{
    public class MagicShowBeginFreeSpinsToRespinRecovery<TResponse>: RepostResponseTransition<TResponse> where TResponse : SpinResponse
    {
        public MagicShowBeginFreeSpinsToRespinRecovery(Evtero.Fsm.AbstractState targetState, ResponseHolder<TResponse> responseHolder) : base(targetState, responseHolder)
        {
        }

        protected override void RepostEvent()
        {
            SourceState.SendEvent(new SpinEvent());
        }

        protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
        {
            // Unlike the free-spin recovery check, a nonzero TotalFreeSpins is not enough on its
            // own here.
            return MagicShowUtils.IsNeedRunCloning(re.Response) && re.Response.FreeSpins.Count > 0;
        }
    }
}
