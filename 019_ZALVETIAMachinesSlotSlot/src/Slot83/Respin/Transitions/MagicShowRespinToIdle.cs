/*
 * Leaves RespinRecovery for Idle when the response has no pending free spins.
 */
using Evtero.Fsm;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.Events;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;

namespace ZALVETIA.Machines.Slot.Slot.Slot83.Respin.Transitions
{
    internal class MagicShowRespinToIdle<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
    {

        public MagicShowRespinToIdle(AbstractState targetState, ResponseHolder<TResponse> responseHolder) : base(targetState, responseHolder)
        {}
        

        protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
        {
            // An empty FreeSpins list passes even if TotalFreeSpins is above zero, since only the
            // list count is checked.
            return re.Response.FreeSpins.Count == 0;
        }
    }
}
