/*
 * Combines several activity detectors into one answer for a spin. The re-spin detector acts as a
 * veto: whenever it is active, the composite reports inactive. Otherwise the inner detectors are
 * combined with AND by default, or with OR after ActiveOnAny(true), which returns the same
 * instance so it can be chained after construction.
 */
using System.Collections.Generic;
using System.Linq;
using SpinResponse = ReelsEngine.BaseGame.ReelNetAPI.SpinResponse;
using ZALVETIA.Machines.Slot.MultiEngine.ActivityDetectors;

namespace ZALVETIA.Machines.Slot.Slot.Slot455.ReelEngine
{
	public class Slot455CompositeActivityEngineDetector : IActivityEngineDetector
	{
		private readonly IActivityEngineDetector _reSpinDetector;
		private bool _isActiveOnAny;
		private readonly IActivityEngineDetector[] _innerDetectors;

		public Slot455CompositeActivityEngineDetector(
			IActivityEngineDetector reSpinDetector,
			params IActivityEngineDetector[] innerDetectors)
		{
			_reSpinDetector = reSpinDetector;
			_innerDetectors = innerDetectors;
		}

		public Slot455CompositeActivityEngineDetector ActiveOnAny(bool onAny)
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

			// With no inner detectors, All returns true and Any returns false; both stop calling
			// detectors at the first one that decides the result.
			return _isActiveOnAny
				? _innerDetectors.Any(i => i.IsActive(viewReels, current, previous))
				: _innerDetectors.All(i => i.IsActive(viewReels, current, previous));
		}
	}
}
