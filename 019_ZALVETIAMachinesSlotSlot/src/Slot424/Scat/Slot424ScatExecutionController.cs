/*
 * Runs the scatter sequence on the frame pulse: the flights to the bowls, followed by a bowl
 * update. The sequence is either started and left running or awaited as a task. Each call rebuilds
 * the sequence, so it reads the response data at call time.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.BowlProgression;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Ext;
using Slots.Common.Helpers;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.Scat
{
    public class Slot424ScatExecutionController
    {
        private readonly IFramePulse _framePulse;
        private readonly Slot424ScatController _scatController;
        private readonly BowlsController _bowlsController;

        public Slot424ScatExecutionController(IFramePulse framePulse, Slot424ScatController scatController,
            BowlsController bowlsController)
        {
            _framePulse = framePulse;
            _scatController = scatController;
            _bowlsController = bowlsController;
        }

        public void ExecuteScatProcess()
        {
            // UpdateIfNeeded runs only after the whole fly action, hit included, has completed.
            var scatController = new SequenceInterval(_scatController.GetFlyAction(),
                new FuncIntervalAction(() => _bowlsController.UpdateIfNeeded()));
            var actionActivator = new ActionActivator(_framePulse, scatController);
            actionActivator.Start();
        }

        public Task ExecuteScatProcessAsync(CancellationToken token)
        {
            var scatController = new SequenceInterval(_scatController.GetFlyAction(),
                new FuncIntervalAction(() => _bowlsController.UpdateIfNeeded()));
            // WithCancellation ties the returned task to the same token the action was started
            // with.
            return _framePulse.StartActionAsync(scatController, token).WithCancellation(token);
        }
    }
}
