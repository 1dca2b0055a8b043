using Evtero.Fsm;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.Events;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot112.Transitions
{
    /// <summary>The silent spin's answer stops the reels; a cancelled request's (none) leaves the machine where it is.</summary>
    internal class SilentRespinToStop<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
    {
        public SilentRespinToStop(AbstractState targetState, ResponseHolder<TResponse> responseHolder)
            : base(targetState, responseHolder)
        {
        }

        protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
        {
            return re.Response != null;
        }
    }
}
