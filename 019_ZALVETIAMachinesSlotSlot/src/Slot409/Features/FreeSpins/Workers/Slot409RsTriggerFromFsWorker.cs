/*
 * Applies the giant cash icon multiplier synchronously when the worker runs, then returns an
 * already completed task, so callers awaiting it continue at once.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Slot.Slot409.CashIcon;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.Features.FreeSpins.Workers
{
    public class Slot409RsTriggerFromFsWorker : IWorker
    {
        private readonly Slot409GiantCashIconController _giantCashIconController;

        public Slot409RsTriggerFromFsWorker(Slot409GiantCashIconController giantCashIconController)
        {
            _giantCashIconController = giantCashIconController;
        }

        public Task DoWorkAsync(CancellationToken token)
        {
            _giantCashIconController.ApplyMultiplier();
            return Task.CompletedTask;
        }
    }
}
