/*
 * Extends the respins state machine with one extra transition. After the base transitions are
 * built, Idle gains an IdleToBonus transition into the Bonus state that uses the shared response
 * holder, and the property exposes that transition to other code.
 */
using ZALVETIA.Machines.Slot.RespinsSlot;
using Evtero;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot135
{
    internal class Slot135GameStateMachine<TResponse> : RespinsStateMachine<TResponse> where TResponse : SpinResponse
    {
        public IdleToBonus<TResponse> IdleToBonus { get; private set; }

        public Slot135GameStateMachine(IFramePulse pulse, ISpinRequestor<TResponse> spinRequestor) : base(pulse, spinRequestor)
        {
        }

        protected override void CreateTransitions()
        {
            base.CreateTransitions();
            IdleToBonus = new IdleToBonus<TResponse>(base.Bonus, base.ResponseHolder);
            base.Idle.AddTransition(IdleToBonus);
        }
    }
}
