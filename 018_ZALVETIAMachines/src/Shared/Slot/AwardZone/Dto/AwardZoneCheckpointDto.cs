namespace ZALVETIA.Machines.Shared.Slot.AwardZone.Dto
{
    /// <summary>
    /// A step of the award zone's move as a re-spin's answer sends it.
    /// </summary>
    public class AwardZoneCheckpointDto
    {
        public AwardZoneDto AwardZone { get; set; }
    }
}
