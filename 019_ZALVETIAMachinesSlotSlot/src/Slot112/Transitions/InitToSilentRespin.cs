using Evtero.Fsm;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.Events;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot112.Transitions
{
    /// <summary>The game restored in the middle of an evaluation that goes on (no bonus): the next spin is asked silently.</summary>
    internal class InitToSilentRespin<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
    {
        public InitToSilentRespin(AbstractState targetState, ResponseHolder<TResponse> responseHolder)
            : base(targetState, responseHolder)
        {
        }

        protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
        {
            return !re.Response.IsBonus && re.Response.ProceedEvaluation;
        }
    }
}
