using Evtero.Fsm;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.Events;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.SlotCommon.Slot57.Transitions
{
    /// <summary>A regular spin whose evaluation goes on (the reels collapse again) asks for the next fall.</summary>
    class RegularSpinToRespin<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
    {
        public RegularSpinToRespin(AbstractState targetState, ResponseHolder<TResponse> responseHolder)
            : base(targetState, responseHolder)
        {
        }

        protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
        {
            return re.Response.ProceedEvaluation;
        }
    }
}
