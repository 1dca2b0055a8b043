using System.Collections.Generic;
using ZALVETIA.Machines.Slot.Slot.Slot401;
using Slots.Common.FeatureChecker;

namespace ZALVETIA.Machines.Slot.Slot.Slot384
{
    /// <summary>
    /// The segment that turns fast spin on for the machine, which its builder asks for the current slot's: 401's
    /// holder under 384's name (no file names another segment for 384).
    /// </summary>
    public class Slot384FastSpinSlotSegmentsHolder : Slot401FastSpinSlotSegmentsHolder
    {
        public Slot384FastSpinSlotSegmentsHolder(IReadOnlyDictionary<int, FeatureType> segments = null) : base(segments)
        {
        }
    }
}
