/*
 * Data object holding the list of frame info for the initial state.
 */
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Api.Dto.Frames
{
    public class Slot450FreeSpinsFramesInitial
    {
        public List<Slot450FrameInfo> FramesInfo { get; set; }
    }
}
