using System.Collections.Generic;

namespace ZALVETIA.Machines.Shared.Maas.Api.Dto.Milestone.MilestoneConfiguration
{
    /// <summary>
    /// The milestones' steps the start answer sends, by the milestone's key.
    /// </summary>
    public class MilestonesConfigurationDto
    {
        public IDictionary<string, List<MilestoneConfigurationItem>> MilestonesConfiguration { get; set; }
    }
}
