/*
 * Adapts the free-spins controller's begin step to the IWorker interface, so a worker pipeline can
 * start free spins by calling one method.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;

namespace ZALVETIA.Machines.Shared.Slot.FreeSpinsLogic.ControllerLogic.Workers
{
    [Obsolete(
        "Avoid using those workers, because it uses IFreeSpinsController. " +
        "Make your workers service oriented LIKE IFreeSpinsController implementations, dont wrap it like that approach")]
    internal class BeginFreeSpinsWorker : IWorker
    {
        private readonly IFreeSpinsController _freeSpinsController;

        public BeginFreeSpinsWorker(IFreeSpinsController freeSpinsController)
        {
            // Stored as given with no null check, so a null controller only fails later, when
            // DoWorkAsync dereferences it.
            _freeSpinsController = freeSpinsController;
        }

        public Task DoWorkAsync(CancellationToken token)
        {
            return _freeSpinsController.BeginFreeSpinsAsync(token);
        }
    }
}
