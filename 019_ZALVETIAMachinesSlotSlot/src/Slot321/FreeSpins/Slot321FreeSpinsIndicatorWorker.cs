/*
 * Worker step that refreshes the free spins indicator from the current spin response and completes
 * synchronously.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;

namespace ZALVETIA.Machines.Slot.Slot.Slot321.FreeSpins
{
    internal class Slot321FreeSpinsIndicatorWorker : IWorker
    {
        private readonly Slot321FreeSpinsIndicatorController _freeSpinsIndicator;

        public Slot321FreeSpinsIndicatorWorker(Slot321FreeSpinsIndicatorController freeSpinsIndicator)
        {
            _freeSpinsIndicator = freeSpinsIndicator;
        }

        public Task DoWorkAsync(CancellationToken token)
        {
            // Unlike the footer workers, no cancellation check runs here, so the token has no
            // effect.
            _freeSpinsIndicator.UpdateIndicators();
            return Task.CompletedTask;
        }
    }
}
