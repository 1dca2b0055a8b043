/*
 * This game state machine for TResponse spin responses differs from its base only in its
 * init-to-scatter transition. It builds that transition as Slot223InitToScatter from the base's
 * Scatter state and response holder.
 */
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.Transitions;
using ReelsEngine.BaseGame.ReelNetAPI;
using Evtero;

namespace ZALVETIA.Machines.Slot.Slot.Slot223.StateMachine
{
    internal class Slot223GameStateMachine<TResponse> : GameStateMachine<TResponse> where TResponse : SpinResponse
    {
        public Slot223GameStateMachine(IFramePulse pulse, ISpinRequestor<TResponse> spinRequestor) : base(pulse, spinRequestor)
        {
        }

        protected override InitToScatter<TResponse> CreateInitToScatterTransition()
        {
            return new Slot223InitToScatter<TResponse>(Scatter, ResponseHolder);
        }
    }
}
