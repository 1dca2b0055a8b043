using Evtero;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.AwardZone.Dto;
using ZALVETIA.Machines.Shared.Slot.AwardZone.Model;

namespace ZALVETIA.Machines.Shared.Slot.AwardZone.Providers
{
    /// <summary>
    /// A route's award zone as the model keeps it (none when the answer names none).
    /// </summary>
    public class AwardZoneProvider : IProvider<AwardZoneDto, AwardZoneModel>
    {
        public AwardZoneModel ConvertObject(AwardZoneDto obj)
        {
            if (obj == null)
            {
                return null;
            }

            var model = new AwardZoneModel();
            Map(obj, model);
            return model;
        }

        public void Map(AwardZoneDto source, AwardZoneModel target)
        {
            target.Location = new Point(source.LineIndex, source.ReelIndex);
            target.Size = source.Size;
        }
    }
}
