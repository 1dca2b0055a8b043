using ZALVETIA.Machines.Shared.Slot.AwardZone.Config;
using ZALVETIA.Machines.Shared.Slot.AwardZone.Model;
using ZALVETIA.Machines.Shared.Slot.Config.NRE;

namespace ZALVETIA.Machines.Shared.Slot.AwardZone
{
    /// <summary>A game mode whose feature begins with a zone drawn at random.</summary>
    public class AwardZoneDetector : AwardZoneDetectorBase
    {
        public AwardZoneDetector(IAwardZoneConfig config, SpinType spinType) : base(config, spinType)
        {
        }

        public override AwardZoneModel GetBeginFeatureAwardZone() => GetRandomAwardZone();
    }
}
