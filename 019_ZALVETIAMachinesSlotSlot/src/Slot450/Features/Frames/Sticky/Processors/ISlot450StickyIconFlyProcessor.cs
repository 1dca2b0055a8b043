/*
 * Runs the sticky icon fly for one frame, typed as the concrete Slot450FrameInfoModel rather than
 * the interface, plus a bet-changed flag.
 */
using ZALVETIA.Machines.Slot.Slot.Slot450.Model.Frames;
using System.Threading;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Features.Frames.Sticky.Processors
{
    public interface ISlot450StickyIconFlyProcessor
    {
        Task ProcessStickyIconFlyAsync(Slot450FrameInfoModel icon, bool isBetChanged, CancellationToken token);
    }
}
