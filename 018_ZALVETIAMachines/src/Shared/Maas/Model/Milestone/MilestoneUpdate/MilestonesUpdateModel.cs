using System.Collections.Generic;

namespace ZALVETIA.Machines.Shared.Maas.Model.Milestone.MilestoneUpdate
{
    /// <summary>
    /// The milestones' updates of a route by their key.
    /// </summary>
    public class MilestonesUpdateModel
    {
        public IDictionary<string, MilestoneUpdateModel> MilestonesUpdate { get; set; } = new Dictionary<string, MilestoneUpdateModel>();
    }
}
