/*
 * Sets the super free-spins meter progress through the same controller type as
 * Slot421SuperFreeSpinsMeterWorker, but calls SetProgress synchronously. It then completes at once
 * and never looks at the token.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot421.Workers
{
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers; 
using ZALVETIA.Machines.Slot.Slot.Slot421.SuperFreeSpinsMeter;

    public class Slot421SuperFreeSpinsStaticMeterWorker : IWorker
    {
        private readonly Slot421SuperFreeSpinsMeterController _meterController;

        public Slot421SuperFreeSpinsStaticMeterWorker(Slot421SuperFreeSpinsMeterController meterController)
        {
            _meterController = meterController;
        }
        
        public Task DoWorkAsync(CancellationToken token)
        {
            _meterController.SetProgress();
            return Task.CompletedTask;
        }
    }
}
