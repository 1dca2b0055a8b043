/*
 * Sends a recovered response back to InitGame when IsBonus is false, the complement of
 * BonusRecoveryToBonus. It derives from RepostResponseTransition but keeps the base RepostEvent,
 * unlike the free-spin transitions that override it.
 */
using ReelsEngine.BaseGame.GameStateMachine.Events;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;

namespace ReelsEngine.BaseGame.GameStateMachine.Transitions
{
    public class BonusRecoveryToInit<TResponse> : RepostResponseTransition<TResponse> where TResponse : ReelsEngine.BaseGame.ReelNetAPI.SpinResponse
    {
        public BonusRecoveryToInit(Evtero.Fsm.AbstractState targetState, ResponseHolder<TResponse> responseHolder)
            : base(targetState, responseHolder)
        { }

        protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
        {
            return !re.Response.IsBonus;
        }
    }
}
