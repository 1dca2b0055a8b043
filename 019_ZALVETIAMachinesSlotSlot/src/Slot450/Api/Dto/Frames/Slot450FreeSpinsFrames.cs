/*
 * Data object grouping the initial and update frame data for free spins.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot450.Api.Dto.Frames
{
    public class Slot450FreeSpinsFrames
    {
        public Slot450FreeSpinsFramesInitial Initial { get; set; }

        public Slot450FreeSpinsFramesUpdate Update { get; set; }
    }
}
