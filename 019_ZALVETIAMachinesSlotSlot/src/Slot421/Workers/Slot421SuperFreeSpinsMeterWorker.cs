/*
 * Starts the super free-spins meter progress update on the worker's token. The catch sees only an
 * OperationCanceledException thrown synchronously while UpdateProgressAsync starts. A task that
 * later ends as cancelled is returned to the caller as it is.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot421.Workers
{
using System;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers; 
using ZALVETIA.Machines.Slot.Slot.Slot421.SuperFreeSpinsMeter;

    public class Slot421SuperFreeSpinsMeterWorker : IWorker
    {
        private readonly Slot421SuperFreeSpinsMeterController _meterController;

        public Slot421SuperFreeSpinsMeterWorker(Slot421SuperFreeSpinsMeterController meterController)
        {
            _meterController = meterController;
        }
        
        public Task DoWorkAsync(CancellationToken token)
        {
            try
            {
                return _meterController.UpdateProgressAsync(token);
            }
            catch (OperationCanceledException)
            {
            }
            return Task.CompletedTask;
        }
    }
}
