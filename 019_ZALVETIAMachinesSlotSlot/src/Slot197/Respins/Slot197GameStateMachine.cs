/*
 * Extends the respins state machine with one extra transition from Stop to Scatter, a
 * StopToScatter over the shared response holder, added after all the transitions the base class
 * creates.
 */
using ZALVETIA.Machines.Slot.RespinsSlot;
using Evtero;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot197.Respins
{
    class Slot197GameStateMachine<TResponse> : RespinsStateMachine<TResponse> where TResponse : SpinResponse
    {
        public Slot197GameStateMachine(IFramePulse pulse, ISpinRequestor<TResponse> spinRequestor) : base(pulse, spinRequestor)
        {
        }

        protected override void CreateTransitions()
        {
            base.CreateTransitions();

            var stopToScatter = new StopToScatter<TResponse>(Scatter, ResponseHolder);
            Stop.AddTransition(stopToScatter);
        }
    }
}
