/*
 * A worker that plays the all-lines blink win presentation through the frame pulse unless fast
 * spin is enabled, in which case it does nothing.
 */
using ZALVETIA.Machines.Shared.Slot.FastSpin;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Actions.Lines;
using Evtero;
using Evtero.Ext;
using System.Threading;
using System.Threading.Tasks;
using Slots.Common.Helpers;
using static Slots.Common.Helpers.TaskHelpers;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Workers
{
    public class Slot442WinLinesWorker : IWorker
    {
        private readonly IFramePulse _framePulse;
        private readonly WinLineActionFactory _winLineFactory;
        private readonly ISlotFastSpinConditionProvider _fastSpinConditionProvider;

        public Slot442WinLinesWorker(
            IFramePulse framePulse,
            WinLineActionFactory winLineFactory,
            ISlotFastSpinConditionProvider fastSpinConditionProvider)
        {
            _framePulse = framePulse;
            _winLineFactory = winLineFactory;
            _fastSpinConditionProvider = fastSpinConditionProvider;
        }

        public Task DoWorkAsync(CancellationToken token)
        {
            // Fast spin is checked once, when the work starts. When it is enabled, the task is
            // already complete and no action is created. Otherwise the factory builds a fresh
            // all-lines blink, and the token is passed to StartActionAsync and also applied
            // through WithCancellation, so cancelling ends the await on the returned task.
            return _fastSpinConditionProvider.IsFastSpinEnabled()
                ? Task.CompletedTask
                : _framePulse
                    .StartActionAsync(
                        _winLineFactory.Create(WinLineActionType.AllLineBlink),
                        token)
                    .WithCancellation(token);
        }
    }
}
