/*
 * Combines several activity detectors into one answer for the same view reels and current and
 * previous spin responses. When the re-spin detector is active, the result is false. Otherwise the
 * inner detectors must all be active or, after ActiveOnAny(true), at least one must be.
 */
using System.Collections.Generic;
using System.Linq;
using SpinResponse = ReelsEngine.BaseGame.ReelNetAPI.SpinResponse;
using ZALVETIA.Machines.Slot.MultiEngine.ActivityDetectors;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.ReelEngine;

public class Slot450CompositeActivityEngineDetector : IActivityEngineDetector
{
    private readonly IActivityEngineDetector _reSpinDetector;
    private bool _isActiveOnAny;

    private readonly IActivityEngineDetector[] _innerDetectors;

    public Slot450CompositeActivityEngineDetector(IActivityEngineDetector reSpinDetector, params IActivityEngineDetector[] innerDetectors)
    {
        _reSpinDetector = reSpinDetector;
        _innerDetectors = innerDetectors;
    }

    public Slot450CompositeActivityEngineDetector ActiveOnAny(bool onAny)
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

        // All is the default. With no inner detectors, All yields true and Any yields false.
        if (!_isActiveOnAny)
        {
            return _innerDetectors
                .All(i => i.IsActive(viewReels, current, previous));
        }

        return _innerDetectors
            .Any(i => i.IsActive(viewReels, current, previous));
    }
}
