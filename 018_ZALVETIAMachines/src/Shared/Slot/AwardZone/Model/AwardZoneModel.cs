using Evtero;

namespace ZALVETIA.Machines.Shared.Slot.AwardZone.Model
{
    /// <summary>
    /// The award zone on the reels: its corner (X the line, Y the reel) and its size in cells.
    /// </summary>
    public class AwardZoneModel
    {
        public Point Location { get; set; }

        public int Size { get; set; }
    }
}
