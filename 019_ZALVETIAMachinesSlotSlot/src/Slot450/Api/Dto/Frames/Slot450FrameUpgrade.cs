/*
 * Data object pairing a position string with an integer level.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot450.Api.Dto.Frames
{
    public class Slot450FrameUpgrade
    {
        public string Position { get; set; }

        public int Level { get; set; }
    }
}
