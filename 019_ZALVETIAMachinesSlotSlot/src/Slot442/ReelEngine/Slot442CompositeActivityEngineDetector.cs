/*
 * Combines several activity detectors into one, and a re-spin detector can veto the result. When
 * that detector reports active, the composite reports inactive whatever the others say. Otherwise
 * the inner detectors are combined with All by default, or with Any once ActiveOnAny has been
 * called.
 */
using System.Collections.Generic;
using SpinResponse = ReelsEngine.BaseGame.ReelNetAPI.SpinResponse;
using ZALVETIA.Machines.Slot.MultiEngine.ActivityDetectors;
using System.Linq;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.ReelEngine
{
    public class Slot442CompositeActivityEngineDetector : IActivityEngineDetector
    {
        private readonly IActivityEngineDetector _reSpinDetector;
        private readonly IActivityEngineDetector[] _innerDetectors;
        private bool _isActiveOnAny;

        public Slot442CompositeActivityEngineDetector(IActivityEngineDetector reSpinDetector, params IActivityEngineDetector[] innerDetectors)
        {
            _reSpinDetector = reSpinDetector;
            _innerDetectors = innerDetectors;
        }

        /// <summary>
        /// Returns the same instance so the mode can be chained onto the constructor call; calling
        /// it with false switches back to All.
        /// </summary>
        public Slot442CompositeActivityEngineDetector ActiveOnAny(bool onAny = true)
        {
            _isActiveOnAny = onAny;
            return this;
        }
        
        public bool IsActive(List<List<int>> viewReels, SpinResponse current, SpinResponse previous)
        {
            // The veto is checked first, so no inner detector is evaluated while the re-spin
            // detector reports active.
            if (_reSpinDetector.IsActive(viewReels, current, previous))
            {
                return false;
            }

            // With no inner detectors, All yields true and Any yields false, so an empty composite
            // is active only in All mode and only outside a re-spin.
            return _isActiveOnAny
                ? _innerDetectors.Any(i => i.IsActive(viewReels, current, previous))
                : _innerDetectors.All(i => i.IsActive(viewReels, current, previous));
        }
    }
}
