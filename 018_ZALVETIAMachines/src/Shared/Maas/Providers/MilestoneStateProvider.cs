/*
 * Converts a route's milestones DTO into a model that keeps each key's total. ConvertObject builds
 * a new model through Map.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.Milestone.Milestone;
using ZALVETIA.Machines.Shared.Maas.Model.Milestone.Milestone;

namespace ZALVETIA.Machines.Shared.Maas.Providers
{
    /// <summary>
    /// The milestones' states of a route's answer as the model keeps them.
    /// </summary>
    public class MilestoneStateProvider : IProvider<MilestonesDto, MilestonesModel>
    {
        public MilestonesModel ConvertObject(MilestonesDto obj)
        {
            var model = new MilestonesModel();
            Map(obj, model);
            return model;
        }

        public void Map(MilestonesDto source, MilestonesModel target)
        {
            // A null source or dictionary gives an empty map, and a null item keeps its key with a
            // total of 0. The target's earlier map is replaced.
            target.Milestones = (source?.Milestones ?? Enumerable.Empty<KeyValuePair<string, MilestoneItem>>())
                .ToDictionary(pair => pair.Key, pair => new MilestoneModel { Total = pair.Value?.Total ?? 0 });
        }
    }
}
