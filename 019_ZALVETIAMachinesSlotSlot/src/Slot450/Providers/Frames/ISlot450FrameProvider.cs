/*
 * Converts frame DTOs to models: a list of frame info by bet, and a single model for free-spins
 * frames.
 */
using ZALVETIA.Machines.Slot.Slot.Slot450.Api.Dto.Frames;
using ZALVETIA.Machines.Slot.Slot.Slot450.Model.Frames;
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Providers.Frames
{
    public interface ISlot450FrameProvider
    {
        List<Slot450FramesByBetInfoModel> Convert(List<Slot450FramesByBetInfo> framesResponse);
        Slot450FramesFreeSpinsModel ConvertFreeSpins(Slot450FreeSpinsFrames freeSpinsFramesResponse);
    }
}
