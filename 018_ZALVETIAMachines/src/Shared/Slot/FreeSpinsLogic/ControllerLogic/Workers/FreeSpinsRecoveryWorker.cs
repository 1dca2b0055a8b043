/*
 * Adapts the controller's recovery step to IWorker so a worker pipeline can run free-spins
 * recovery; the worker holds no state beyond the controller reference.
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
    internal class FreeSpinsRecoveryWorker : IWorker
    {
        private readonly IFreeSpinsController _freeSpinsController;

        public FreeSpinsRecoveryWorker(IFreeSpinsController freeSpinsController)
        {
            _freeSpinsController = freeSpinsController;
        }

        public Task DoWorkAsync(CancellationToken token)
        {
            // The token is forwarded as is, so whether cancellation is honoured depends on the
            // controller.
            return _freeSpinsController.RecoveryFreeSpinsAsync(token);
        }
    }
}
