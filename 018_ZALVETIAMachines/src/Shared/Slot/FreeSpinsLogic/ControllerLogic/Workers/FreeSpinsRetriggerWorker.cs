/*
 * Adapts the controller's retrigger step to IWorker; each DoWorkAsync call forwards exactly one
 * RetriggerFreeSpinsAsync call and keeps no record of earlier ones.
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
    internal class FreeSpinsRetriggerWorker : IWorker
    {
        private readonly IFreeSpinsController _freeSpinsController;

        public FreeSpinsRetriggerWorker(IFreeSpinsController freeSpinsController)
        {
            // Only this reference is kept; any free-spins state belongs to the controller, which
            // may be shared with other workers.
            _freeSpinsController = freeSpinsController;
        }

        public Task DoWorkAsync(CancellationToken token)
        {
            return _freeSpinsController.RetriggerFreeSpinsAsync(token);
        }
    }
}
