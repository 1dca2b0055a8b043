/*
 * Treats a spin as a feature start when the base check says so, or when its respin count becomes
 * positive right after a spin with zero respins.
 */
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.MultiEngine.ActivityDetectors;

namespace ZALVETIA.Machines.Slot.Slot.Slot190
{
    internal class Slot190ActivityEngineDetector : FeatureActivityEngineDetector
    {
        public Slot190ActivityEngineDetector(string featureType) : base(featureType, false)
        {
        }

        protected override bool IsFeatureStart(SpinResponse current, SpinResponse prevoius)
        {
            // Without a previous response only the base check applies; previous 0 and current 3
            // counts as a start, but 3 then 2 does not.
            return base.IsFeatureStart(current, prevoius) ||
                   (current.ReSpinCount > 0 && prevoius != null && prevoius.ReSpinCount == 0);
        }
    }
}
