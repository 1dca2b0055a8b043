/*
 * Fires on a response after a bonus that closes a respin round: it is not a scatter, no respins
 * are left now, and the previous response had some.
 */
using Evtero.Fsm;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.Events;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.RespinsSlot
{
    /// <summary>The bonus came on the last respin.</summary>
    public class BonusToEndRespins<TResponse> : RepostResponseTransition<TResponse> where TResponse : SpinResponse
    {
        private readonly GameStateMachine<TResponse> _stateMachine;

        public BonusToEndRespins(AbstractState targetState, ResponseHolder<TResponse> responseHolder, GameStateMachine<TResponse> stateMachine)
            : base(targetState, responseHolder)
        {
            _stateMachine = stateMachine;
        }

        protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
        {
            // PreviousResponse is null-checked before its ReSpinCount is read, so with no previous
            // response the round cannot end here. Example: previous 1 and current 0 fires.
            return !re.Response.IsScatter && re.Response.ReSpinCount == 0 && PreviousResponse != null && PreviousResponse.ReSpinCount > 0;
        }
    }
}
