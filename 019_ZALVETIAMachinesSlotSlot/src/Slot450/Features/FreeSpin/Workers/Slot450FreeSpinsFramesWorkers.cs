using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.Components.StickyIcons;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Slot.Slot450.Features.Frames.Sticky.Processors;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Features.FreeSpin.Workers
{
    /// <summary>
    /// Free spins resumed: their frames, as the answer holds them, stuck on the reels.
    /// </summary>
    public class Slot450FreeSpinsRecoveryWorker : IWorker
    {
        private readonly ISlot450StickyIconProcessor _stickyIconProcessor;

        public Slot450FreeSpinsRecoveryWorker(ISlot450StickyIconProcessor stickyIconProcessor)
        {
            _stickyIconProcessor = stickyIconProcessor;
        }

        public Task DoWorkAsync(CancellationToken token)
        {
            return _stickyIconProcessor.ProcessStickyIconsAsync(token, false, true);
        }
    }

    /// <summary>
    /// Free spins over: their frames taken off, the frames of the bet stuck again.
    /// </summary>
    public class Slot450EndFreeSpinsWorker : IWorker
    {
        private readonly IStickyIconController _stickyIconController;
        private readonly ISlot450StickyIconProcessor _stickyIconProcessor;

        public Slot450EndFreeSpinsWorker(IStickyIconController stickyIconController, ISlot450StickyIconProcessor stickyIconProcessor)
        {
            _stickyIconController = stickyIconController;
            _stickyIconProcessor = stickyIconProcessor;
        }

        public Task DoWorkAsync(CancellationToken token)
        {
            _stickyIconController.RemoveIcons();
            return _stickyIconProcessor.ProcessStickyIconsAsync(token);
        }
    }
}
