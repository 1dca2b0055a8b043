/*
 * Holds one frame's state: a position string, a level and its upgrades.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot450.Api.Dto.Frames
{
    public class Slot450FrameInfo
    {
        public string Position { get; set; }
        public int Level { get; set; }
        public Slot450FrameUpgrade Upgrades { get; set; }
    }
}
