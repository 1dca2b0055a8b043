using System.Collections.Generic;

namespace ZALVETIA.Machines.Shared.Maas.Api.Dto.Milestone.MilestoneUpdate
{
    /// <summary>
    /// The milestones' updates of a route's answer, by their key.
    /// </summary>
    public class MilestonesUpdateDto
    {
        public IDictionary<string, MilestoneUpdateDto> MilestonesUpdate { get; set; }
    }
}
