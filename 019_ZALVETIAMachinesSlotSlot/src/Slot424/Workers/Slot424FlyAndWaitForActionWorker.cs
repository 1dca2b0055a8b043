/*
 * Runs the scat process and returns its task, so the worker completes only when
 * ExecuteScatProcessAsync does, with the token passed straight through. Slot424FlyActionWorker is
 * the variant that does not wait.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Slot.Slot424.Scat;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.Workers
{
    public class Slot424FlyAndWaitForActionWorker : IWorker
    {
        private readonly Slot424ScatExecutionController _scatExecutionController;

        public Slot424FlyAndWaitForActionWorker(Slot424ScatExecutionController scatExecutionController)
        {
            _scatExecutionController = scatExecutionController;
        }

        public Task DoWorkAsync(CancellationToken token)
        {
            return _scatExecutionController.ExecuteScatProcessAsync(token);
        }
    }
}
