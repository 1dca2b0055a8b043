/*
 * Restores the free-spin presentation when a session resumes inside free spins. It sets the same
 * footer mode and background as the begin-free-spins step, but it only shows the indicator and
 * plays no won animation. It then completes at once.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.Components.CustomFreeSpinsIndicator;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot417.Features.Respins.Background;

namespace ZALVETIA.Machines.Slot.Slot.Slot417.Workers
{
    public class Slot417FreeSpinRecoveryWorker : IWorker
    {
        private readonly Slot417BackgroundController _backgroundController;
        private readonly ICustomFreeSpinsIndicatorController _indicatorController;
        private readonly ISpinStopFooter _footer;
        
        public Slot417FreeSpinRecoveryWorker(
            Slot417BackgroundController backgroundController, 
            ICustomFreeSpinsIndicatorController indicatorController,
            ISpinStopFooter footer
            )
        {
            _backgroundController = backgroundController;
            _indicatorController = indicatorController;
            _footer = footer;
        }

        public Task DoWorkAsync(CancellationToken token)
        {
            _footer.SetFreeSpinMode(true);
            _backgroundController.ChangeToFreeSpinBackground();
            _indicatorController.ShowIndicator(true);
            // Nothing here is asynchronous, so the step reports completion immediately.
            return Task.CompletedTask;
        }
    }
}
