/*
 * Adds a Slot158 transition from Idle straight into free-spin recovery. The transition is taken
 * when the response it receives holds any free spins. All the standard transitions of the base
 * machine are kept.
 */
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.Events;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
using ReelsEngine.BaseGame.ReelNetAPI;
using Evtero;
using Evtero.Fsm;
using Evtero.Scene.V2;

namespace ZALVETIA.Machines.Slot.Slot.Slot158.StateMachine
{
    internal class IdleToFreeSpin<TResponse>
        : ResponseTransition<TResponse>
        where TResponse : SpinResponse
    {
        public IdleToFreeSpin(AbstractState targetState, ResponseHolder<TResponse> responseHolder)
            : base(targetState, responseHolder)
        {
        }

        protected override bool ResponseEventTest(ResponseEvent<TResponse> response)
        {
            // The transition fires only when the FreeSpins collection is not empty.
            return response.Response.FreeSpins.Count > 0;
        }
    }
    
    internal class Slot158GameStateMachine<TResponse> : GameStateMachine<TResponse>
        where TResponse : SpinResponse
    {
        public Slot158GameStateMachine(IFramePulse pulse, ISpinRequestor<TResponse> spinRequestor)
            : base(pulse, spinRequestor)
        {
        }

        protected override void CreateTransitions()
        {
            // The base transitions are created first, and this one is added to Idle after them.
            base.CreateTransitions();

            // The target is the FreeSpinRecovery state, so a free-spin response seen in Idle
            // resumes free spins there.
            var idleToFreeSpin = new IdleToFreeSpin<TResponse>(FreeSpinRecovery, ResponseHolder);
            Idle.AddTransition(idleToFreeSpin);
        }
    }
}
