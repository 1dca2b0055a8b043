/*
 * Moves from FreeSpinRecovery to FreeSpin when the response holds any free spins: a Count of 2
 * passes and a Count of 0 does not. RepostEvent is overridden to send a new SpinEvent to the root,
 * which is the event that FreeSpin's transition to MakeRequest accepts.
 */
using Evtero.Fsm;
using ReelsEngine.BaseGame.GameStateMachine.Events;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;

namespace ReelsEngine.BaseGame.GameStateMachine.Transitions
{
    public class FreeSpinRecoveryToFreeSpin<TResponse> : RepostResponseTransition<TResponse> where TResponse : ReelsEngine.BaseGame.ReelNetAPI.SpinResponse
    {
        public FreeSpinRecoveryToFreeSpin(Evtero.Fsm.AbstractState targetState, ResponseHolder<TResponse> responseHolder)
            : base(targetState, responseHolder)
        { }

        protected override void RepostEvent()
        {
            SourceState.Root.SendEvent(new SpinEvent());
        }

        protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
        {
            return re.Response.FreeSpins.Count > 0;
        }
    }
}
