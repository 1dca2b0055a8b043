/*
 * Frame data: a settable grid Point position and a settable integer level.
 */
using Evtero;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Model.Frames
{
    public interface ISlot450FrameInfoModel
    {
        Point Position { get; set; }
        int Level { get; set; }
    }
}
