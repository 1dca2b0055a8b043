using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.Model
{
    /// <summary>
    /// The bowl's progress: the milestone it stands at and the total gathered towards it.
    /// </summary>
    public class Slot409MilestonesModel
    {
        public int CurrentMilestoneId { get; set; }

        public int Total { get; set; }
    }

    /// <summary>
    /// The bowl's milestones: each milestone's threshold by its id.
    /// </summary>
    public class Slot409MilestonesConfigurationModel
    {
        public IDictionary<int, int> ThresholdById { get; set; } = new Dictionary<int, int>();
    }
}
