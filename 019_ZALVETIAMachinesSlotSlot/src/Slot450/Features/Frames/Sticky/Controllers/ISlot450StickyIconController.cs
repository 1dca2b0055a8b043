/*
 * Sticky frame contract: awaitable steps that stick a frame or an initial free-spin frame given as
 * ISlot450FrameInfoModel, and synchronous removal of all icons or only those at given positions.
 */
using ZALVETIA.Machines.Slot.Slot.Slot450.Model.Frames;
using Evtero;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Features.Frames.Sticky.Controllers
{
    public interface ISlot450StickyIconController
    {
        Task StickFrameAsync(ISlot450FrameInfoModel icon, CancellationToken token);
        Task StickInitialFrameFreeSpinAsync(ISlot450FrameInfoModel icon, CancellationToken token);
        void RemoveIcons();
        void RemoveIconsByPositions(List<Point> positions);
    }
}
