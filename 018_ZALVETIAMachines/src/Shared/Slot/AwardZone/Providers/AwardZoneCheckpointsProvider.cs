/*
 * Turns a re-spin's checkpoint DTOs into models in the same order. Each checkpoint's zone goes
 * through AwardZoneProvider, and its cell strings are parsed into points.
 */
using System.Linq;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.AwardZone.Dto;
using ZALVETIA.Machines.Shared.Slot.AwardZone.Model;
using ZALVETIA.Machines.Slot;

namespace ZALVETIA.Machines.Shared.Slot.AwardZone.Providers
{
    /// <summary>
    /// A re-spin's award zone steps as the model keeps them, with the cells each collects.
    /// </summary>
    public class AwardZoneCheckpointsProvider : IProvider<AwardZoneCheckpointsDto, AwardZoneCheckpointsModel>
    {
        private readonly AwardZoneProvider _awardZoneProvider;

        public AwardZoneCheckpointsProvider(AwardZoneProvider awardZoneProvider)
        {
            _awardZoneProvider = awardZoneProvider;
        }

        public AwardZoneCheckpointsModel ConvertObject(AwardZoneCheckpointsDto obj)
        {
            var model = new AwardZoneCheckpointsModel();
            Map(obj, model);
            return model;
        }

        public void Map(AwardZoneCheckpointsDto source, AwardZoneCheckpointsModel target)
        {
            // The target's list is replaced, not added to. A null source or null Checkpoints gives
            // an empty list, a null CollectLocations gives no cells, and a checkpoint without a
            // zone gets a null AwardZone.
            target.Checkpoints = (source?.Checkpoints ?? Enumerable.Empty<AwardZoneCheckpointDto>())
                .Select(checkpoint => new AwardZoneCheckpointModel
                {
                    AwardZone = _awardZoneProvider.ConvertObject(checkpoint.AwardZone),
                    CollectLocations = (checkpoint.CollectLocations ?? Enumerable.Empty<string>()).Select(location => location.ToPointLocation()).ToList()
                })
                .ToList();
        }
    }
}
