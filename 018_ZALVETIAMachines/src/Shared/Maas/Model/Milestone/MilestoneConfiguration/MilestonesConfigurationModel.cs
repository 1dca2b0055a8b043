using System.Collections.Generic;

namespace ZALVETIA.Machines.Shared.Maas.Model.Milestone.MilestoneConfiguration
{
    /// <summary>
    /// The milestones' steps (the totals that reach each) by the milestone's key.
    /// </summary>
    public class MilestonesConfigurationModel
    {
        public IDictionary<string, List<int>> MilestonesConfiguration { get; set; } = new Dictionary<string, List<int>>();
    }
}
