/*
 * After a spin stops, runs sticky-icon processing with `false`, the same flag the begin-re-spins
 * worker passes, while the recovery worker passes `true`.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot455.Features.Respins.Workers
{
    using System.Threading;
    using System.Threading.Tasks;
    using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
    using ZALVETIA.Machines.Slot.Slot.Slot455.Features.Respins.StickyIcons;

    public class Slot455AfterStopSpinWorker : IWorker
    {
        private readonly ISlot455StickyIconProcessor _iconProcessor;

        public Slot455AfterStopSpinWorker(ISlot455StickyIconProcessor iconProcessor)
        {
            _iconProcessor = iconProcessor;
        }

        public Task DoWorkAsync(CancellationToken token)
        {
            return _iconProcessor.ProcessStickyIconsAsync(false, token);
        }
    }
}
