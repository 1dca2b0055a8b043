/*
 * Worker step that starts the single-layout scatter flight and completes at once.
 */
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using System.Threading;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.ScatLogic
{
    public class Slot451ScatFlyWorker : IWorker
    {
        private readonly Slot451ScatExecutionController _scatExecutionController;

        public Slot451ScatFlyWorker(
            Slot451ScatExecutionController scatExecutionController)
        {
            _scatExecutionController = scatExecutionController;
        }

        public Task DoWorkAsync(CancellationToken token)
        {
            // The returned task is already complete while the animation still runs on the frame
            // pulse, and the token is not passed on.
            _scatExecutionController.ExecuteScatProcess();
            return Task.CompletedTask;
        }
    }
}
