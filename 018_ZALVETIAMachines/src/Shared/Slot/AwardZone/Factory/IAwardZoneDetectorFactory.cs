namespace ZALVETIA.Machines.Shared.Slot.AwardZone.Factory
{
    /// <summary>The award zone detectors of the regular game, free spins and re-spins.</summary>
    public interface IAwardZoneDetectorFactory
    {
        IAwardZoneDetector BaseGameAwardZoneDetector { get; }

        IAwardZoneDetector FreeSpinAwardZoneDetector { get; }

        IAwardZoneDetector ReSpinAwardZoneDetector { get; }
    }
}
