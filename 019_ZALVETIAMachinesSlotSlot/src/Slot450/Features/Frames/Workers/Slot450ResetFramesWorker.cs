using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.Components.StickyIcons;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Features.Frames.Workers
{
    /// <summary>
    /// The frames stuck on the reels taken off (as free spins or the wheel begin: their frames start again).
    /// </summary>
    public class Slot450ResetFramesWorker : IWorker
    {
        private readonly IStickyIconController _stickyIconController;

        public Slot450ResetFramesWorker(IStickyIconController stickyIconController)
        {
            _stickyIconController = stickyIconController;
        }

        public Task DoWorkAsync(CancellationToken token)
        {
            _stickyIconController.RemoveIcons();
            return Task.CompletedTask;
        }
    }
}
