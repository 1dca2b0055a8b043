/*
 * Tests a spin response for a re-spin that continues a running series and, on a match, starts the
 * next spin by calling DoSpin on the state machine passed to the constructor instead of posting an
 * event.
 */
using Evtero.Fsm;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.Events;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.RespinsSlot
{
    /// <summary>A respin stopped with more to come: the next is spun.</summary>
    public class StopToRespins<TResponse> : RepostResponseTransition<TResponse> where TResponse : SpinResponse
    {
        private readonly GameStateMachine<TResponse> _stateMachine;

        public StopToRespins(AbstractState targetState, ResponseHolder<TResponse> responseHolder, GameStateMachine<TResponse> stateMachine)
            : base(targetState, responseHolder)
        {
            _stateMachine = stateMachine;
        }

        protected override void RepostEvent()
        {
            _stateMachine.DoSpin();
        }

        protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
        {
            // Example: ReSpinCount 2 after a PreviousResponse with 3 passes; a null
            // PreviousResponse, or IsBonus true, fails.
            return !re.Response.IsBonus && !re.Response.IsScatter && re.Response.ReSpinCount > 0 && PreviousResponse != null && PreviousResponse.ReSpinCount > 0;
        }
    }
}
