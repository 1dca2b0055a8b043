/*
 * Converts a route's milestone updates into a model that holds each key's added amount and new
 * total. ConvertObject fills a new model through Map.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.Milestone.MilestoneUpdate;
using ZALVETIA.Machines.Shared.Maas.Model.Milestone.MilestoneUpdate;

namespace ZALVETIA.Machines.Shared.Maas.Providers
{
    /// <summary>
    /// The milestones' updates of a route's answer as the model keeps them.
    /// </summary>
    public class MilestoneUpdateProvider : IProvider<MilestonesUpdateDto, MilestonesUpdateModel>
    {
        public MilestonesUpdateModel ConvertObject(MilestonesUpdateDto obj)
        {
            var model = new MilestonesUpdateModel();
            Map(obj, model);
            return model;
        }

        public void Map(MilestonesUpdateDto source, MilestonesUpdateModel target)
        {
            // A null item keeps its key with Added and Total both 0. A null source or dictionary
            // leaves an empty map in place of the old one.
            target.MilestonesUpdate = (source?.MilestonesUpdate ?? Enumerable.Empty<KeyValuePair<string, MilestoneUpdateDto>>())
                .ToDictionary(pair => pair.Key, pair => new MilestoneUpdateModel { Added = pair.Value?.Added ?? 0, Total = pair.Value?.Total ?? 0 });
        }
    }
}
