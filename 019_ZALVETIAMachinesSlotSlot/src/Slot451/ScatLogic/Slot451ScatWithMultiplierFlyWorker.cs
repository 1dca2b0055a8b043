/*
 * Worker step that runs the single-layout scatter flight with its multiplier handling and finishes
 * when that sequence does.
 */
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using System.Threading;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.ScatLogic
{
    public class Slot451ScatWithMultiplierFlyWorker : IWorker
    {
        private readonly Slot451ScatExecutionController _scatExecutionController;

        public Slot451ScatWithMultiplierFlyWorker(
            Slot451ScatExecutionController scatExecutionController)
        {
            _scatExecutionController = scatExecutionController;
        }

        public Task DoWorkAsync(CancellationToken token)
        {
            // The task completes only after the win check at the end of the sequence and is tied
            // to the token for cancellation.
            return _scatExecutionController.ExecuteSingleScatProcessWithMultiplierAsync(token);
        }
    }
}
