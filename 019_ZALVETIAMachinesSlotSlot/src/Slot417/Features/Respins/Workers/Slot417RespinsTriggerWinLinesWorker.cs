/*
 * Worker that plays the scatter win-line action when respins trigger. The factory builds the
 * action, the frame pulse runs it, and WithCancellation ends the returned task early if the token
 * is cancelled.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Actions.Lines;
using Evtero;
using Evtero.Ext;
using Slots.Common.Helpers;

namespace ZALVETIA.Machines.Slot.Slot.Slot417.Features.Respins.Workers
{
    public class Slot417RespinsTriggerWinLinesWorker : IWorker
    {
        private readonly WinLineActionFactory _winLineFactory;
        private readonly IFramePulse _framePulse;

        public Slot417RespinsTriggerWinLinesWorker(
            IFramePulse framePulse,
            WinLineActionFactory winLineFactory)
        {
            _framePulse = framePulse;
            _winLineFactory = winLineFactory;
        }

        public Task DoWorkAsync(CancellationToken token)
        {
            // Uses StartActionAsync rather than the StartActionSafeAsync used by the other respin
            // workers.
            return _framePulse.StartActionAsync(_winLineFactory.Create(WinLineActionType.Scatter), token)
                .WithCancellation(token); 
        }
    }
}
