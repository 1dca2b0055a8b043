using System.Collections.Generic;
using Slots.Common.FeatureChecker;

namespace ZALVETIA.Machines.Slot.Slot.Slot401
{
    /// <summary>
    /// The segment that turns fast spin on for each machine of 401's family (its builder asks it for
    /// the current slot's): the one given for the slot, else the general fast spin segment (no file names another for
    /// 401 or 418).
    /// </summary>
    public class Slot401FastSpinSlotSegmentsHolder
    {
        private readonly IReadOnlyDictionary<int, FeatureType> _segments;

        public Slot401FastSpinSlotSegmentsHolder(IReadOnlyDictionary<int, FeatureType> segments = null)
        {
            _segments = segments ?? new Dictionary<int, FeatureType>();
        }

        public FeatureType GetFeatureType(int slotId)
        {
            return _segments.TryGetValue(slotId, out var segment) ? segment : FeatureType.FastSpin;
        }
    }
}
