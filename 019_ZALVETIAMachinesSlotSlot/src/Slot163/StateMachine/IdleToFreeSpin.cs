/*
 * Fires only when the response is a scatter, lists at least one free spin, and is not a bonus, so
 * a scatter response that is also a bonus never takes this path.
 */
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
using ReelsEngine.BaseGame.ReelNetAPI;
using Evtero.Fsm;
using ReelsEngine.BaseGame.GameStateMachine.Events;

namespace ZALVETIA.Machines.Slot.Slot.Slot163.StateMachine
{
    internal class IdleToFreeSpin<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
    {
        public IdleToFreeSpin(AbstractState targetState, ResponseHolder<TResponse> responseHolder)
            : base(targetState, responseHolder)
        {
        }

        protected override bool ResponseEventTest(ResponseEvent<TResponse> response)
        {
            return response.Response.IsScatter && response.Response.FreeSpins.Count > 0 && !response.Response.IsBonus;
        }
    }
}
