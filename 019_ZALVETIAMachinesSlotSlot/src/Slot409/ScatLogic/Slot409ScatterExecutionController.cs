/*
 * Runs the scatter sequence: all scatter flights first, then the bowl progressive update or an
 * empty step. It offers a fire-and-forget form and an awaitable form that build the same sequence.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Slot.Slot.Slot409.Progressive;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Ext;
using Slots.Common.Helpers;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.ScatLogic
{
    public class Slot409ScatterExecutionController
    {
        private readonly IFramePulse _framePulse;
        private readonly Slot409ScatController _scatController;
        private readonly Slot409BowlProgressiveController _bowlProgressiveController;

        public Slot409ScatterExecutionController(IFramePulse framePulse,
            Slot409ScatController scatController,
            Slot409BowlProgressiveController bowlProgressiveController)
        {
            _framePulse = framePulse;
            _scatController = scatController;
            _bowlProgressiveController = bowlProgressiveController;
        }

        public void ExecuteScatProcess()
        {
            // A new action is built on each call, so both steps read whatever response is current
            // at that moment.
            var action =
                new SequenceInterval(_scatController.GetFlyAction(),
                    _bowlProgressiveController.GetUpdateOrEmptyAction());
            // Starts on the frame pulse and returns at once; the caller gets no signal when the
            // sequence ends.
            new ActionActivator(_framePulse, action).Start();
        }

        public Task ExecuteScatProcessAsync(CancellationToken token)
        {
            var action =
                new SequenceInterval(_scatController.GetFlyAction(),
                    _bowlProgressiveController.GetUpdateOrEmptyAction());

            // Completes when the sequence finishes on the frame pulse, or ends early once the
            // token is cancelled.
            return _framePulse.StartActionAsync(action, token).WithCancellation(token);
        }
    }
}
