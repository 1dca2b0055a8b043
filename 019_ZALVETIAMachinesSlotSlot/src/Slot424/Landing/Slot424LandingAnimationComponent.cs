using System.Collections.Generic;
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.FastSpin;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.MultiEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.Landing
{
    /// <summary>
    /// 424's landings on its dynamic reel engines (the engines by index, as the dynamic engines' config names them): the
    /// parametric landing of its icons, none where the fast spin is on (as its stop worker skips the landings), and all of
    /// them dropped as the dynamic engines change.
    /// </summary>
    public class Slot424LandingAnimationComponent : ParametricLandingAnimationComponent<ParametricLandingAnimator>, ILandingAnimator,
        ISlot424LandingAnimator
    {
        private readonly ISlotFastSpinConditionProvider _fastSpinConditionProvider;

        public Slot424LandingAnimationComponent(ISlotFastSpinConditionProvider fastSpinConditionProvider, IEnumerable<int> engineIndices,
            bool playLandingAfterStopPressed, int numberOfSymbols, int[] numberOfSymbolsInColumns, params int[] iconsIds)
            : base(engineIndices, playLandingAfterStopPressed, numberOfSymbols, numberOfSymbolsInColumns, iconsIds)
        {
            _fastSpinConditionProvider = fastSpinConditionProvider;
        }

        public new void ProcessResponse(SpinResponse current, SpinResponse previous)
        {
            base.ProcessResponse(_fastSpinConditionProvider.IsFastSpinEnabled() ? null : current, previous);
        }

        public void Clear()
        {
            base.ProcessResponse(null, null);
        }

        protected override ReelsEngine.ReelEngine GetReelEngine(int engineIndex)
        {
            return ((MultiEngineMachineEnvironment)MachineEnvironment).MultiReelEngines.ReelEngines[engineIndex];
        }
    }
}
