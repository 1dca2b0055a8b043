/*
 * Leaves Idle for the target state only when the response is a bonus with a positive BonusRoom; a
 * bonus response with BonusRoom of zero or less does not fire this transition.
 */
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
using ReelsEngine.BaseGame.ReelNetAPI;
using Evtero.Fsm;
using ReelsEngine.BaseGame.GameStateMachine.Events;

namespace ZALVETIA.Machines.Slot.Slot.Slot163.StateMachine
{
    internal class IdleToBonus<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
    {
        public IdleToBonus(AbstractState targetState, ResponseHolder<TResponse> responseHolder)
            : base(targetState, responseHolder)
        {
        }

        protected override bool ResponseEventTest(ResponseEvent<TResponse> response)
        {
            return response.Response.IsBonus && response.Response.BonusRoom > 0;
        }
    }
}
