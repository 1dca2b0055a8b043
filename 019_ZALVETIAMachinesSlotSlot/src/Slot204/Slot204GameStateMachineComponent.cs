/*
 * Spin state machine that passes each incoming response to the injected modifier before the base
 * class handles it.
 */
using ZALVETIA.Machines.Shared.Slot.ReponseModifiers;
using ZALVETIA.Machines.Slot.MultiEngine;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot204
{
    internal class Slot204GameStateMachineComponent : RespinMultiEngineGameStateMachineComponent
    {
        private readonly IResponseModifier<SpinResponse> _modifier;

        public Slot204GameStateMachineComponent(int animEngineIndex, IResponseModifier<SpinResponse> modifier) : base(animEngineIndex)
        {
            _modifier = modifier;
        }
        
        protected override void UpdateOnResponseReceived(SpinResponse response)
        {
            // Runs before base.UpdateOnResponseReceived, so the base logic only ever sees the
            // modified response, and CurrentResponse is read before the base update runs.
            _modifier.Modify(response, CurrentResponse);
            base.UpdateOnResponseReceived(response);
        }
    }
}
