/*
 * Moves from BonusRecovery to Bonus when the incoming response's IsBonus is true.
 * BonusRecoveryToInit tests the opposite, so exactly one of the pair matches. Unlike that sibling,
 * it derives from ResponseTransition, not RepostResponseTransition.
 */
using ReelsEngine.BaseGame.GameStateMachine.Events;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;

namespace ReelsEngine.BaseGame.GameStateMachine.Transitions
{
    public class BonusRecoveryToBonus<TResponse> : ResponseTransition<TResponse> where TResponse : ReelsEngine.BaseGame.ReelNetAPI.SpinResponse
    {
        public BonusRecoveryToBonus(Evtero.Fsm.AbstractState targetState, ResponseHolder<TResponse> responseHolder)
            : base(targetState, responseHolder)
        { }

        protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
        {
            return re.Response.IsBonus;
        }
    }
}
