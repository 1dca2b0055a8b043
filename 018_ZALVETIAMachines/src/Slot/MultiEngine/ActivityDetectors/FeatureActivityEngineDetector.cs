using System.Collections.Generic;
using CoreSpinResponse = ZALVETIA.Machines.Core.ReelNetAPI.SpinResponse;
using SpinResponse = ReelsEngine.BaseGame.ReelNetAPI.SpinResponse;

namespace ZALVETIA.Machines.Slot.MultiEngine.ActivityDetectors
{
    /// <summary>
    /// Active while the responses carry the feature of a trigger type:
    /// on the spin that starts it only where asked, still on the one after its last; without a previous response
    /// (recovery) the current one decides. viewReels are ignored.
    /// </summary>
    public class FeatureActivityEngineDetector : IActivityEngineDetector
    {
        private readonly string _featureType;
        private readonly bool _isActiveOnFeatureStart;

        public FeatureActivityEngineDetector(string featureType, bool isActiveOnFeatureStart)
        {
            _featureType = featureType;
            _isActiveOnFeatureStart = isActiveOnFeatureStart;
        }

        public bool IsActive(List<List<int>> viewReels, SpinResponse current, SpinResponse previous)
        {
            if (previous == null)
            {
                return current.IsFeatureExists(_featureType);
            }

            if (IsFeatureStart((CoreSpinResponse)current, (CoreSpinResponse)previous))
            {
                return _isActiveOnFeatureStart;
            }

            return current.IsFeatureExists(_featureType) || previous.IsFeatureExists(_featureType);
        }

        /// <summary>Whether the spin starts the feature: the current response carries it, the previous one not.</summary>
        protected virtual bool IsFeatureStart(CoreSpinResponse current, CoreSpinResponse previous)
        {
            return current.IsFeatureExists(_featureType) && !previous.IsFeatureExists(_featureType);
        }
    }
}
