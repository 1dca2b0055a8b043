/*
 * Data object holding the list of frame info for an update.
 */
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Api.Dto.Frames
{
    public class Slot450FreeSpinsFramesUpdate
    {
        public List<Slot450FrameInfo> FramesInfo { get; set; }
    }
}
