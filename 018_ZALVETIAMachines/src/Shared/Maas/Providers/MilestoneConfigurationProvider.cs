/*
 * Converts the milestones' configuration DTO into a model that maps each milestone key to its
 * steps' targets. ConvertObject makes a fresh model and fills it through Map.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.Milestone.MilestoneConfiguration;
using ZALVETIA.Machines.Shared.Maas.Model.Milestone.MilestoneConfiguration;

namespace ZALVETIA.Machines.Shared.Maas.Providers
{
    /// <summary>
    /// The milestones' steps of the start answer as the model keeps them (each step's target).
    /// </summary>
    public class MilestoneConfigurationProvider : IProvider<MilestonesConfigurationDto, MilestonesConfigurationModel>
    {
        public MilestonesConfigurationModel ConvertObject(MilestonesConfigurationDto obj)
        {
            var model = new MilestonesConfigurationModel();
            Map(obj, model);
            return model;
        }

        public void Map(MilestonesConfigurationDto source, MilestonesConfigurationModel target)
        {
            // A null source, dictionary or step list gives an empty dictionary or list instead of
            // throwing. The model's dictionary is replaced, not merged. For example, key "a" with
            // steps whose targets are 10 and 20 becomes "a" -> [10, 20].
            target.MilestonesConfiguration = (source?.MilestonesConfiguration ?? Enumerable.Empty<KeyValuePair<string, List<MilestoneConfigurationItem>>>())
                .ToDictionary(pair => pair.Key, pair => (pair.Value ?? new List<MilestoneConfigurationItem>()).Select(item => item.Target).ToList());
        }
    }
}
