using System.Collections.Generic;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.Milestone.MilestoneUpdate;

namespace ZALVETIA.Machines.Shared.Maas.Api.Dto.Milestone.Milestone
{
    /// <summary>
    /// A route's answer with the milestones' states and their updates.
    /// </summary>
    public interface IMilestoneDtoProvider
    {
        IDictionary<string, MilestoneItem> Milestones { get; }

        IDictionary<string, MilestoneUpdateDto> MilestonesUpdate { get; }
    }
}
