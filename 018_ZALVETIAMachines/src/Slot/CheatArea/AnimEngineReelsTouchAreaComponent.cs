/*
 * Reels touch area for one engine of a multi-engine machine. It names the placeholder from that
 * engine's icon holder pattern and points the shared reel config at that engine's config before
 * the base component sets up. Both members cast MachineEnvironment to
 * MultiEngineMachineEnvironment, so any other environment throws an InvalidCastException.
 */
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.MultiEngine;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.CheatArea
{
    class AnimEngineReelsTouchAreaComponent : ReelsTouchAreaComponent
    {
        private readonly int _animEngineIndex;

        public AnimEngineReelsTouchAreaComponent(int animEngineIndex)
        {
            this._animEngineIndex = animEngineIndex;
        }

        /// <summary>
        /// The engine's own IconsHolderName pattern is filled with the engine index.
        /// </summary>
        protected override string CheatAreaPlaceholderTemplate => string.Format(((MultiEngineMachineEnvironment)MachineEnvironment).MultiSlotParams.Params[_animEngineIndex].ResourceConvention.IconsHolderName, _animEngineIndex);

        public override void ProcessEnvironment()
        {
            var environment = (MultiEngineMachineEnvironment) MachineEnvironment;
            // This replaces the environment's ReelConfig for everything that reads it later, not
            // only for this component. It has to come before the base call, which runs with it.
            MachineEnvironment.ReelConfig = environment.MultiSlotParams.MultiReelConfigs[_animEngineIndex];
            base.ProcessEnvironment();
        }
    }
}
