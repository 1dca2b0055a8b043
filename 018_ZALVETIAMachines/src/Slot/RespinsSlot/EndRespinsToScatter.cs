/*
 * Fires when the response that ends a respin round is a scatter. The idle and free spin end
 * transitions all reject scatters, so a scatter can leave the round's end only through this one.
 */
using Evtero.Fsm;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.Events;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.RespinsSlot
{
    /// <summary>Respins ended on a scatter.</summary>
    public class EndRespinsToScatter<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
    {
        public EndRespinsToScatter(AbstractState targetState, ResponseHolder<TResponse> responseHolder)
            : base(targetState, responseHolder)
        {
        }

        protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
        {
            // Only IsScatter is read; the respin and free spin counts do not matter.
            return re.Response.IsScatter;
        }
    }
}
