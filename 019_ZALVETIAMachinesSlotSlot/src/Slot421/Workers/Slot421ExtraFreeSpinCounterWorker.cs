/*
 * Plays the extra-spins-won animation on the free-spin counter and then holds the sequence for 400
 * ms measured by the frame pulse. That wait is returned as the worker's task, so the next step
 * starts only after it.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.Components.CustomFreeSpinsIndicator;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using Evtero;
using Slots.Common.Helpers;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.Workers
{
    public class Slot421ExtraFreeSpinCounterWorker: IWorker
    {
        private const int DelayShow = 400;
        
        private readonly ICustomFreeSpinsIndicatorController _customFreeSpinsIndicatorController;
        private readonly IFramePulse _framePulse;

        public Slot421ExtraFreeSpinCounterWorker(
            ICustomFreeSpinsIndicatorController customFreeSpinsIndicatorController,
            IFramePulse framePulse)
        {
            _customFreeSpinsIndicatorController = customFreeSpinsIndicatorController;
            _framePulse = framePulse;
        }
        
        /// <summary>
        /// The token is not checked first, so the animation always starts and only the wait
        /// observes cancellation.
        /// </summary>
        public Task DoWorkAsync(CancellationToken token)
        {
            _customFreeSpinsIndicatorController.PlayExtraSpinsWon();
            
            return GameTimer.Wait(DelayShow, _framePulse, token).WithCancellation(token);
        }
    }
}
