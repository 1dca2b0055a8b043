/*
 * Switches the presentation into free-spin mode by putting the footer in free-spin mode, changing
 * to the free-spin background and playing the extra-spins-won animation on the indicator. It then
 * finishes after a fixed delay.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.Components.CustomFreeSpinsIndicator;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot417.Features.Respins.Background;
using Evtero;

namespace ZALVETIA.Machines.Slot.Slot.Slot417.Workers
{
    public class Slot417BeginFreeSpinsWorker : IWorker
    {
        /// <summary>
        /// Fixed wait, passed to GameTimer.Wait, that gives the extra-spins animation time to play
        /// before the step completes.
        /// </summary>
        private const int ExtraSpinAnimationDelay = 500;
        
        private readonly Slot417BackgroundController _backgroundController;
        private readonly ICustomFreeSpinsIndicatorController _indicatorController;
        private readonly ISpinStopFooter _footer;

        public Slot417BeginFreeSpinsWorker(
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
            _indicatorController.PlayExtraSpinsWon();
            // The three calls above only start their effects. The returned task is just the fixed
            // wait, and the token is not passed to it.
            return GameTimer.Wait(ExtraSpinAnimationDelay);
        }
    }
}
