using ZALVETIA.Machines.Shared.Slot.AwardZone.Model;
using ZALVETIA.Machines.Shared.Slot.Config.NRE;

namespace ZALVETIA.Machines.Shared.Slot.AwardZone
{
    /// <summary>Where a game mode's award zone stands: a new one drawn at random, and the one its feature begins with.</summary>
    public interface IAwardZoneDetector
    {
        /// <summary>The spins whose zone it gives (the regular game, free spins or re-spins).</summary>
        SpinType SpinType { get; }

        AwardZoneModel GetRandomAwardZone();

        AwardZoneModel GetBeginFeatureAwardZone();
    }
}
