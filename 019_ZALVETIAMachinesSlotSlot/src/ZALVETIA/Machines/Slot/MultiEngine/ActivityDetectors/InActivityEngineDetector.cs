using System.Collections.Generic;
using System.Linq;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.MultiEngine.ActivityDetectors
{
    /// <summary>
    /// Active when none of the given detectors is: the engine that shows the spins the others
    /// don't take.
    /// </summary>
    public class InActivityEngineDetector : IActivityEngineDetector
    {
        private readonly IActivityEngineDetector[] _detectors;

        public InActivityEngineDetector(params IActivityEngineDetector[] detectors)
        {
            _detectors = detectors;
        }

        public bool IsActive(List<List<int>> viewReels, SpinResponse current, SpinResponse previous)
        {
            return !_detectors.Any(detector => detector.IsActive(viewReels, current, previous));
        }
    }
}
