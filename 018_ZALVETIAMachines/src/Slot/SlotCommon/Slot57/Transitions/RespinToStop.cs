/*
 * Builds a response transition whose test accepts every response event, whatever its flags; the
 * target state and response holder are passed to the base type unchanged.
 */
using Evtero.Fsm;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.Events;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.SlotCommon.Slot57.Transitions
{
    /// <summary>Each fall's answer stops the reels.</summary>
    class RespinToStop<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
    {
        public RespinToStop(AbstractState targetState, ResponseHolder<TResponse> responseHolder)
            : base(targetState, responseHolder)
        {
        }

        protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
        {
            // No field of the response is read.
            return true;
        }
    }
}
