using System.Collections.Generic;

namespace ZALVETIA.Machines.Shared.Maas.Model.Milestone.Milestone
{
    /// <summary>
    /// The milestones' states by their key.
    /// </summary>
    public class MilestonesModel
    {
        public IDictionary<string, MilestoneModel> Milestones { get; set; } = new Dictionary<string, MilestoneModel>();
    }
}
