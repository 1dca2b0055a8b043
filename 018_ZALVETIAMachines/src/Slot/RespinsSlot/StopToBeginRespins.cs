/*
 * Fires once the reels stop on a spin that opens a respin round: no bonus or scatter, respins now,
 * and none in the previous response.
 */
using Evtero.Fsm;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.Events;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.RespinsSlot
{
    /// <summary>The stopped spin began respins.</summary>
    public class StopToBeginRespins<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
    {
        public StopToBeginRespins(AbstractState targetState, ResponseHolder<TResponse> responseHolder)
            : base(targetState, responseHolder)
        {
        }

        protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
        {
            // A null PreviousResponse counts as having none. Previous 0 and current 2 fires, while
            // previous 2 does not.
            return !re.Response.IsBonus && !re.Response.IsScatter && re.Response.ReSpinCount > 0 && (PreviousResponse == null || PreviousResponse.ReSpinCount == 0);
        }
    }
}
