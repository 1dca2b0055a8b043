/*
 * Extends the respins state machine with two Slot178 transitions out of the Scatter state. One
 * leads to respins recovery and one leads to beginning respins. Both read the shared response
 * holder and are exposed as properties.
 */
using ZALVETIA.Machines.Slot.RespinsSlot;
using ZALVETIA.Machines.Slot.Slot.Slot178.Scatter.Transition;
using Evtero;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot178
{
    internal class Slot178RespinStateMachine<TResponse> : RespinsStateMachine<TResponse> where TResponse : SpinResponse
    {
        public Slot178ScatterToRespinsRecovery<TResponse> ScatterToRespinsRecovery { get; private set; }
        public Slot178ScatterToBeginRespins<TResponse> ScatterToBeginRespins { get; private set; }

        public Slot178RespinStateMachine(IFramePulse pulse, ISpinRequestor<TResponse> spinRequestor) : base(pulse, spinRequestor)
        {
        }

        protected override void CreateTransitions()
        {
            // The base transitions are created first, so these two are added to Scatter after any
            // transitions the base adds there.
            base.CreateTransitions();
            ScatterToRespinsRecovery = new Slot178ScatterToRespinsRecovery<TResponse>(RespinsRecovery, ResponseHolder);
            Scatter.AddTransition(ScatterToRespinsRecovery);

            ScatterToBeginRespins = new Slot178ScatterToBeginRespins<TResponse>(BeginRespins, ResponseHolder);
            Scatter.AddTransition(ScatterToBeginRespins);
        }
    }
}
