/*
 * Worker step that either begins free spins or retriggers them. The IsFirstFreeSpins condition,
 * read at the moment the worker runs, decides which. The controller's task is returned, so whoever
 * awaits the worker waits for it.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Shared.Slot.FreeSpinsLogic.ControllerLogic;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;

namespace ZALVETIA.Machines.Slot.Slot.Slot321.FreeSpins
{
    internal class Slot321FreeSpinsWorker : IWorker
    {
        private readonly IFreeSpinsController _freeSpinsController;
        private readonly ICondition _isFirstFreeSpins;
        
        public Slot321FreeSpinsWorker(
            IFreeSpinsController freeSpinsController,
            IConditionProvider conditionProvider)
        {
            _freeSpinsController = freeSpinsController;
            // Fetched by name once at construction, while its value is read again on every
            // DoWorkAsync call.
            _isFirstFreeSpins = conditionProvider.GetCondition<ICondition>("IsFirstFreeSpins");
        }

        public Task DoWorkAsync(CancellationToken token)
        {
            // Any state where the condition is false takes the retrigger path, and the token is
            // passed on to either call.
            return _isFirstFreeSpins.IsSatisfied()
                ? _freeSpinsController.BeginFreeSpinsAsync(token)
                : _freeSpinsController.RetriggerFreeSpinsAsync(token);
        }
    }
}
