/*
 * Gives each game mode the first registered detector whose SpinType matches. Each property
 * searches the registered detectors again every time it is read.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Shared.Slot.Config.NRE;

namespace ZALVETIA.Machines.Shared.Slot.AwardZone.Factory
{
    /// <summary>The registered detectors by their spins: Regular the regular game's, Bonus the free spins', Respin the re-spins'.</summary>
    public class AwardZoneDetectorFactory : IAwardZoneDetectorFactory
    {
        private readonly IEnumerable<IAwardZoneDetector> _detectors;

        public AwardZoneDetectorFactory(IEnumerable<IAwardZoneDetector> detectors)
        {
            _detectors = detectors;
        }

        public IAwardZoneDetector BaseGameAwardZoneDetector => Get(SpinType.Regular);

        public IAwardZoneDetector FreeSpinAwardZoneDetector => Get(SpinType.Bonus);

        public IAwardZoneDetector ReSpinAwardZoneDetector => Get(SpinType.Respin);

        /// <summary>
        /// First throws when no detector has that SpinType; when several match, the one enumerated
        /// first is used.
        /// </summary>
        private IAwardZoneDetector Get(SpinType spinType) => _detectors.First(detector => detector.SpinType == spinType);
    }
}
