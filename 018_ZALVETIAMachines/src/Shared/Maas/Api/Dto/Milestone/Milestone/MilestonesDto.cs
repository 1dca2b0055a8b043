using System.Collections.Generic;

namespace ZALVETIA.Machines.Shared.Maas.Api.Dto.Milestone.Milestone
{
    /// <summary>
    /// The milestones of a route's answer, by their key.
    /// </summary>
    public class MilestonesDto
    {
        public IDictionary<string, MilestoneItem> Milestones { get; set; }
    }
}
