namespace ZALVETIA.Machines.Shared.Slot.AwardZone.Model
{
    /// <summary>
    /// A step of the award zone's move in a re-spin: where the zone stands at it.
    /// </summary>
    public class AwardZoneCheckpointModel
    {
        public AwardZoneModel AwardZone { get; set; }
    }
}
