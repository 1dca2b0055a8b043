using ZALVETIA.Machines.Shared.Maas.Model.Milestone.MilestoneConfiguration;

namespace ZALVETIA.Machines.Shared.Maas.Model.Milestone
{
    /// <summary>
    /// A start model with the milestones' steps.
    /// </summary>
    public interface IStartMilestoneModelProvider
    {
        MilestonesConfigurationModel MilestonesConfigurationModel { get; }
    }
}
