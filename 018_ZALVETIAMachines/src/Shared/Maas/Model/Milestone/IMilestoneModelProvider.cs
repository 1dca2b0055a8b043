using ZALVETIA.Machines.Shared.Maas.Model.Milestone.Milestone;
using ZALVETIA.Machines.Shared.Maas.Model.Milestone.MilestoneUpdate;

namespace ZALVETIA.Machines.Shared.Maas.Model.Milestone
{
    /// <summary>
    /// A route's model with the milestones' states and updates.
    /// </summary>
    public interface IMilestoneModelProvider
    {
        MilestonesModel MilestonesModel { get; }

        MilestonesUpdateModel MilestonesUpdateModel { get; }
    }
}
