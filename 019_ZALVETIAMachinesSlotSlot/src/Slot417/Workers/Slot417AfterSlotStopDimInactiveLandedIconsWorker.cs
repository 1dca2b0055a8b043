/*
 * Worker step that hands the landing animation controller's task for dimming inactive landed icons
 * straight back, so the step ends when that task does and the same cancellation token governs it.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Slot.Slot417.Landing;

namespace ZALVETIA.Machines.Slot.Slot.Slot417.Workers
{
    public class Slot417AfterSlotStopDimInactiveLandedIconsWorker : IWorker
    {
        private readonly Slot417LandingAnimationController _landingAnimationController;

        public Slot417AfterSlotStopDimInactiveLandedIconsWorker(
            Slot417LandingAnimationController landingAnimationController)
        {
            _landingAnimationController = landingAnimationController;
        }
        
        public Task DoWorkAsync(CancellationToken token)
        {
            return _landingAnimationController.DimAllInactiveLandedIconsAsync(token);
        }
    }
}
