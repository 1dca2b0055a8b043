using System.Collections.Generic;

namespace ZALVETIA.Machines.Shared.Maas.Api.Dto.Milestone.MilestoneConfiguration
{
    /// <summary>
    /// A start answer with the milestones' steps.
    /// </summary>
    public interface IStartMilestoneDtoProvider
    {
        IDictionary<string, List<MilestoneConfigurationItem>> MilestonesConfiguration { get; }
    }
}
