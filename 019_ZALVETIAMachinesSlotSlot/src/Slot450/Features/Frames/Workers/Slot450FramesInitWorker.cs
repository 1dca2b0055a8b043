/*
 * Runs sticky icon processing with the second argument false and returns the processor's task
 * directly, so the caller awaits it and sees its cancellation or exceptions.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Slot.Slot450.Features.Frames.Sticky.Processors;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Features.Frames.Workers
{
    public class Slot450FramesInitWorker : IWorker
    {
        private readonly ISlot450StickyIconProcessor _stickyIconProcessor;

        public Slot450FramesInitWorker(
            ISlot450StickyIconProcessor stickyIconProcessor)
        {
            _stickyIconProcessor = stickyIconProcessor;
        }

        public Task DoWorkAsync(CancellationToken token)
        {
            // Unlike the bet-change component, which passes true, this passes false.
            return _stickyIconProcessor.ProcessStickyIconsAsync(token, false);
        }
    }
}
