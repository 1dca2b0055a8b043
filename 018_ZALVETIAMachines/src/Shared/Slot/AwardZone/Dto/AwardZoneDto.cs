namespace ZALVETIA.Machines.Shared.Slot.AwardZone.Dto
{
    /// <summary>
    /// The award zone as a route's answer sends it: its corner's line and reel and its size.
    /// </summary>
    public class AwardZoneDto
    {
        public int LineIndex { get; set; }

        public int ReelIndex { get; set; }

        public int Size { get; set; }
    }
}
