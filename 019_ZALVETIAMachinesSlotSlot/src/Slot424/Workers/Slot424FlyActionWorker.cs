/*
 * Starts the scat process unless the IsInstantWinTriggered condition holds, in which case it does
 * nothing. Unlike Slot424FlyAndWaitForActionWorker, it calls the synchronous ExecuteScatProcess
 * and completes at once without waiting for the process.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Slot.Slot424.Scat;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.Workers
{
    public class Slot424FlyActionWorker : IWorker
    {
        private readonly Slot424ScatExecutionController _scatExecutionController;
        private readonly ICondition _isInstantWinTriggered;

        public Slot424FlyActionWorker(IConditionProvider conditionProvider, Slot424ScatExecutionController scatExecutionController)
        {
            _scatExecutionController = scatExecutionController;
            // The condition object is fetched once here and evaluated anew on each DoWorkAsync
            // call.
            _isInstantWinTriggered = conditionProvider.GetCondition<ICondition>("IsInstantWinTriggered");
        }

        public Task DoWorkAsync(CancellationToken token)
        {
            if (_isInstantWinTriggered.IsSatisfied())
            {
                return Task.CompletedTask;
            }

            _scatExecutionController.ExecuteScatProcess();
            return Task.CompletedTask;
        }
    }
}
