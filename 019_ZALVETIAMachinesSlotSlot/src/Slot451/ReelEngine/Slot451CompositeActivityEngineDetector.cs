/*
 * Combines several activity detectors into one, with a respin detector that vetoes the rest: when
 * it reports active, the composite reports inactive without asking the others.
 */
using SpinResponse = ReelsEngine.BaseGame.ReelNetAPI.SpinResponse;
using ZALVETIA.Machines.Slot.MultiEngine.ActivityDetectors;
using System.Collections.Generic;
using System.Linq;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.ReelEngine
{

    public class Slot451CompositeActivityEngineDetector : IActivityEngineDetector
    {
        private readonly IActivityEngineDetector _reSpinDetector;
        private readonly IActivityEngineDetector[] _innerDetectors;
        private bool _isActiveOnAny;

        public Slot451CompositeActivityEngineDetector(
            IActivityEngineDetector reSpinDetector,
            params IActivityEngineDetector[] innerDetectors)
        {
            _reSpinDetector = reSpinDetector;
            _innerDetectors = innerDetectors;
        }

        /// <summary>
        /// Chooses any-mode, or all-mode when passed false (the default before this is called), and
        /// returns the same instance so it can be chained after construction.
        /// </summary>
        public Slot451CompositeActivityEngineDetector ActiveOnAny(bool onAny = true)
        {
            _isActiveOnAny = onAny;
            return this;
        }

        public bool IsActive(List<List<int>> viewReels, SpinResponse current, SpinResponse previous)
        {
            if (_reSpinDetector.IsActive(viewReels, current, previous))
            {
                return false;
            }

            // Any stops at the first active detector and All at the first inactive one, so later
            // detectors may go unasked; with no inner detectors, all-mode yields true and any-mode
            // false.
            return _isActiveOnAny 
                ? _innerDetectors.Any(i => i.IsActive(viewReels, current, previous)) 
                : _innerDetectors.All(i => i.IsActive(viewReels, current, previous));
        }
    }
}
