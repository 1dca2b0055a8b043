using System.Linq;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.AwardZone.Dto;
using ZALVETIA.Machines.Shared.Slot.AwardZone.Model;

namespace ZALVETIA.Machines.Shared.Slot.AwardZone.Providers
{
    /// <summary>
    /// A re-spin's award zone steps as the model keeps them.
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
            target.Checkpoints = (source?.Checkpoints ?? Enumerable.Empty<AwardZoneCheckpointDto>())
                .Select(checkpoint => new AwardZoneCheckpointModel { AwardZone = _awardZoneProvider.ConvertObject(checkpoint.AwardZone) })
                .ToList();
        }
    }
}
