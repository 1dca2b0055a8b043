/*
 * A response-driven state transition whose test passes only for a spin response that is not a
 * bonus, is a scatter, is not the start of free spins, and carries at least one respin.
 */
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Events;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions.Infra;
using ZALVETIA.Machines.Core.ReelNetAPI;
using Evtero.Fsm;

namespace ZALVETIA.Machines.Slot.Slot.Slot417.StateMachine.Transitions
{
    public class StopFreeSpinToScatterAndRespins<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
    {
        public StopFreeSpinToScatterAndRespins(AbstractState targetState, ResponseHolder<TResponse> responseHolder) : base(targetState, responseHolder)
        {
        }

        protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
        {
            // For example, a scatter response with ReSpinCount 2 and IsBegin false passes, while
            // the same response with ReSpinCount 0 fails.
            return re.Response.IsBonus == false
                && re.Response.IsScatter == true
                && re.Response.FreeSpins.IsBegin == false
                && re.Response.ReSpinCount > 0;
        }
    }
}
