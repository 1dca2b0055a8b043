using ZALVETIA.Machines.Shared.Slot.AwardZone;
using ZALVETIA.Machines.Shared.Slot.AwardZone.Config;
using ZALVETIA.Machines.Shared.Slot.AwardZone.Model;
using ZALVETIA.Machines.Shared.Slot.Config.NRE;

namespace ZALVETIA.Machines.Slot.Slot.Slot417.Features.AwardZone
{
    public class Slot417RespinAwardZoneDetector : AwardZoneDetectorBase
    {
        private const int StartAwardZoneReelIndex = 0;
        private const int StartAwardZoneLineIndex = 3;
        private const int StartAwardZoneSize = 2;
        public Slot417RespinAwardZoneDetector(IAwardZoneConfig config, SpinType spinType) : base(config, spinType)
        {
        }

        public override AwardZoneModel GetBeginFeatureAwardZone()
        {
            // Builds a new model on each call. The point takes the line index first and the reel
            // index second.
            return new AwardZoneModel()
            {
                Location = new Evtero.Point(StartAwardZoneLineIndex, StartAwardZoneReelIndex),
                Size = StartAwardZoneSize
            };
        }
    }
}
