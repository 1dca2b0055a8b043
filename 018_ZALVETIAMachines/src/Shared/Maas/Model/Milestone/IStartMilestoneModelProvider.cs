using ZALVETIA.Machines.Shared.Maas.Model.Milestone.Milestone;
using ZALVETIA.Machines.Shared.Maas.Model.Milestone.MilestoneConfiguration;

namespace ZALVETIA.Machines.Shared.Maas.Model.Milestone
{
    /// <summary>
    /// A start model with the milestones' steps and states.
    /// </summary>
    public interface IStartMilestoneModelProvider
    {
        MilestonesConfigurationModel MilestonesConfigurationModel { get; }

        MilestonesModel MilestonesModel { get; }
    }
}
