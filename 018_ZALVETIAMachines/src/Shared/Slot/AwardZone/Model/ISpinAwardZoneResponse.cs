namespace ZALVETIA.Machines.Shared.Slot.AwardZone.Model
{
    /// <summary>A spin's answer as the award zone reads it: the zone it stands at and, on a re-spin, its steps.</summary>
    public interface ISpinAwardZoneResponse
    {
        AwardZoneModel AwardZone { get; }

        AwardZoneCheckpointsModel AwardZoneCheckpoints { get; }
    }
}
