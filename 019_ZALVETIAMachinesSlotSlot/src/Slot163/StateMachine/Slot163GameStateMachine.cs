/*
 * Keeps the base transitions and adds two from Idle that share the ResponseHolder: bonus responses
 * with a positive BonusRoom go to Bonus, and non-bonus scatters with free spins go to Scatter.
 */
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.ReelNetAPI;
using Evtero;

namespace ZALVETIA.Machines.Slot.Slot.Slot163.StateMachine
{
    internal class Slot163GameStateMachine<TResponse> : GameStateMachine<TResponse> where TResponse : SpinResponse
    {
        public Slot163GameStateMachine(IFramePulse pulse, ISpinRequestor<TResponse> spinRequestor)
            : base(pulse, spinRequestor)
        {
        }

        protected override void CreateTransitions()
        {
            base.CreateTransitions();
            Idle.AddTransition(new IdleToBonus<TResponse>(Bonus, ResponseHolder));
            Idle.AddTransition(new IdleToFreeSpin<TResponse>(Scatter, ResponseHolder));
        }
    }
}
