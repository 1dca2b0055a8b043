/*
 * Leaves RespinRecovery for FreeSpin when more than one free spin remains. RepostEvent then sends
 * a new SpinEvent to the source state.
 */
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.Events;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot83.Respin.Transitions
{
    internal class MagicShowRespinToFreeSpins<TResponse> : RepostResponseTransition<TResponse> where TResponse : SpinResponse
    {
        public MagicShowRespinToFreeSpins(Evtero.Fsm.AbstractState targetState, ResponseHolder<TResponse> responseHolder) : base(targetState, responseHolder)
        {
        }

        protected override void RepostEvent()
        {
            SourceState.SendEvent(new SpinEvent());
        }

        protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
        {
            // A count of exactly 1 is left to the end-of-free-spins transition.
            return re.Response.FreeSpins.Count > 1;
        }
    }
}
