/*
 * Restores the base game when free spins end. It first picks a random base-game award zone and
 * runs the award zone reset to it on the frame pulse, waiting for that to finish. Only then does
 * it turn off the footer's free-spin mode, switch to the base background, hide the free-spin
 * indicator and refill the main engine reel with random regular icons.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.AwardZone.Factory;
using ZALVETIA.Machines.Shared.Slot.Components.CustomFreeSpinsIndicator;
using ZALVETIA.Machines.Shared.Slot.AwardZone.Controller;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot417.Features.Respins.Background;
using ZALVETIA.Machines.Slot.Slot.Slot417.ReelEngine;
using Evtero;
using Slots.Common.Helpers;
using Slots.Common.StagesBase;
using Evtero.Ext;

namespace ZALVETIA.Machines.Slot.Slot.Slot417.Workers
{
    public class Slot417EndFreeSpinsWorker : IWorker
    {
        private readonly Slot417BackgroundController _backgroundController;
        private readonly ICustomFreeSpinsIndicatorController _freeSpinsIndicatorController;
        private readonly Slot417ReelStateController _reelStateController;
        private readonly IAwardZoneController _awardZoneController;
        private readonly IAwardZoneDetectorFactory _awardZoneDetectorFactory;
        private readonly ISpinStopFooter _footer;
        private readonly IStageHolder _stageHolder;
        private readonly IFramePulse _framePulse;

        public Slot417EndFreeSpinsWorker(
            Slot417BackgroundController backgroundController, 
            ISpinStopFooter footer,
            IAwardZoneDetectorFactory awardZoneDetectorFactory,
            IAwardZoneController awardZoneController,
            IStageHolder stageHolder,
            IFramePulse framePulse,
            Slot417ReelStateController reelStateController,
            ICustomFreeSpinsIndicatorController freeSpinsIndicatorController)
        {
            _backgroundController = backgroundController;
            _footer = footer;
            _awardZoneDetectorFactory = awardZoneDetectorFactory;
            _awardZoneController = awardZoneController;
            _stageHolder = stageHolder;
            _framePulse = framePulse;
            _reelStateController = reelStateController;
            _freeSpinsIndicatorController = freeSpinsIndicatorController;
        }

        public async Task DoWorkAsync(CancellationToken token)
        {
            // The next zone is drawn from the base-game detector, because play returns to the base
            // game after this step.
            var nextAward = _awardZoneDetectorFactory.BaseGameAwardZoneDetector.GetRandomAwardZone();
            // Both the action and the wait use the current stage's cancellation token, not the
            // token passed to this method. If that stage is cancelled, the await ends early and
            // the steps below do not run.
            await _framePulse.StartActionSafeAsync(_awardZoneController.ResetAction(nextAward), _stageHolder.CurrentStage.StageCancellationToken)
                .WithCancellation(_stageHolder.CurrentStage.StageCancellationToken);
            _footer.SetFreeSpinMode(false);
            _backgroundController.ChangeToBaseGameBackground();
            _freeSpinsIndicatorController.HideIndicator();
            // The reel refill comes last, after the background and indicator have been switched
            // back to the base game.
            _reelStateController.FillMainEngineReelWithRandomRegularIcons();
        }
    }
}
