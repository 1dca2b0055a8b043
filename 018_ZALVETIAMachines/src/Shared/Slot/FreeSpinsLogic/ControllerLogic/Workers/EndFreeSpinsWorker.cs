/*
 * Adapts the controller's end step to IWorker, letting a worker pipeline close free spins with the
 * same single call shape as the other controller workers.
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
    internal class EndFreeSpinsWorker : IWorker
    {
        private readonly IFreeSpinsController _freeSpinsController;

        public EndFreeSpinsWorker(IFreeSpinsController freeSpinsController)
        {
            _freeSpinsController = freeSpinsController;
        }

        public Task DoWorkAsync(CancellationToken token)
        {
            // The controller's task is returned unawaited, so its completion, faults and
            // cancellation reach the caller unchanged.
            return _freeSpinsController.EndFreeSpinsAsync(token);
        }
    }
}
