/*
 * Fires when a respin round ends on the last free spin: the response has no bonus, no scatter and
 * no free spins left, while the previous response still had free spins.
 */
using Evtero.Fsm;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.Events;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.RespinsSlot
{
    /// <summary>Respins ended on the last free spin.</summary>
    public class EndRespinsToEndFreeSpin<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
    {
        public EndRespinsToEndFreeSpin(AbstractState targetState, ResponseHolder<TResponse> responseHolder)
            : base(targetState, responseHolder)
        {
        }

        protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
        {
            // Example: a previous FreeSpins.Count of 1 and a current count of 0 fires. A previous
            // count of 0 belongs to EndRespinsToIdle instead.
            return !re.Response.IsBonus && !re.Response.IsScatter && re.Response.FreeSpins.Count == 0 && PreviousResponse != null && PreviousResponse.FreeSpins.Count > 0;
        }
    }
}
