/*
 * Leaves RespinRecovery for EndOfFreeSpins when exactly one free spin remains in the response; any
 * other count fails this test.
 */
using Evtero.Fsm;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.Events;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;

namespace ZALVETIA.Machines.Slot.Slot.Slot83.Respin.Transitions
{
    internal class MagicShowRespinRecoveryToEndFreeSpins<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
    {
        public MagicShowRespinRecoveryToEndFreeSpins(AbstractState targetState, ResponseHolder<TResponse> responseHolder) : base(targetState, responseHolder)
        {}

        protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
        {
            // For example, a count of 2 goes to FreeSpin instead, and 0 goes to Idle.
            return re.Response.FreeSpins.Count == 1;
        }
    }
}
