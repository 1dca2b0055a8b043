/*
 * Groups a list of frame states under the bet value they belong to.
 */
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Api.Dto.Frames
{
    public class Slot450FramesByBetInfo
    {
        public double Bet { get; set; }
        public List<Slot450FrameInfo> FramesInfo { get; set; }
    }
}
