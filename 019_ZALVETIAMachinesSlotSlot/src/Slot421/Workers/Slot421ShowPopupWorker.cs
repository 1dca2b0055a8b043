/*
 * Opens the popup driven by TController with no input and returns the manager's task as the
 * worker's task.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot421.Workers
{
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Popups;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers; 
using Evtero;
using Slots.Common.BlockingAction;
using Slots.Common.Controllers;

    public class Slot421ShowPopupWorker<TController, TResult> : IWorker
        where TController : ControllerWithResultBase<TResult>
    {
        private readonly IMachineOpenPopupManager _machineOpenPopupManager;

        public Slot421ShowPopupWorker(IMachineOpenPopupManager machineOpenPopupManager)
        {
            _machineOpenPopupManager = machineOpenPopupManager;
        }

        public Task DoWorkAsync(CancellationToken token)
        {
            // Passes Unit.Nothing as the input, EnemyPickingBonus as the blocking command type,
            // true for the flag, and Machine as the source; TResult only fixes the controller's
            // result type.
            return _machineOpenPopupManager.OpenPopupAsync<TController, Unit, TResult>(Unit.Nothing, token, BlockingActionCommandType.EnemyPickingBonus, true, BlockingActionSource.Machine);
        }
    }
}
