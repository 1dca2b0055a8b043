/*
 * Runs the regular variant of the progressive popup. It reads the provider's popup data, shows the
 * popup without awaiting it, waits the open delay, plays the puzzle update with that data, copies
 * the current progress into the previous one and calls SetProgress(null) on the regular-state
 * progress. Popup events are handled only for the close delay, after which the popup closes and
 * the controller completes, also when StopToken was cancelled.
 */
using System;
using ZALVETIA.Machines.Shared.Slot;
using ZALVETIA.Machines.Slot.Slot.Slot311.Config.Puzzle;
using ZALVETIA.Machines.Slot.Slot.Slot311.Progressive.Progress;
using Evtero;
using Slots.Common.Helpers;
using Slots.Common.Machines.Resources;
using Slots.Common.StagesBase;

namespace ZALVETIA.Machines.Slot.Slot.Slot311.Progressive.StatePopup
{
    public class Slot311ProgressivePopupWithUpdateController : Slot311ProgressivePopupControllerBase
    {
        private readonly Slot311PuzzleConfig _puzzlePuzzleConfig;
        private readonly Slot311ProgressiveStatePopupDataProvider _popupDataProvider;
        private readonly Slot311RegularStateUpdateProgress _regularStateUpdateProgress;
        private readonly Slot311ProgressiveProvider _progressiveProvider;

        public Slot311ProgressivePopupWithUpdateController(
            ICurrentSlotIdStorage slotIdStorage,
            IStageHolder stageHolder,
            ISlotUiControlFactory slotUiControlFactory,
            Slot311PuzzleConfig puzzlePuzzleConfig,
            Slot311ProgressiveStatePopupDto popupDto,
            Slot311ProgressiveStatePopupDataProvider popupDataProvider,
            Slot311RegularStateUpdateProgress regularStateUpdateProgress,
            Slot311ProgressiveProvider progressiveProvider) : base(
            slotIdStorage,
            stageHolder,
            slotUiControlFactory,
            popupDto)
        {
            _puzzlePuzzleConfig = puzzlePuzzleConfig;
            _popupDataProvider = popupDataProvider;
            _regularStateUpdateProgress = regularStateUpdateProgress;
            _progressiveProvider = progressiveProvider;
        }
        
        protected override async void OnStart()
        {
            base.OnStart();
            
            try
            {
                // A null popup returns from the whole method, skipping Close and Complete below.
                if (_popup == null)
                    return;

                var stage = _stageHolder.CurrentStage;

                var token = stage.StageCancellationToken;
                // The data is read before the progress values below are changed, and it is this
                // copy that is passed to UpdatePuzzleAsync.
                var popupData = _popupDataProvider.GetPopupData();
                // Not awaited and tied to the stage token, so the open delay runs while the popup
                // is shown.
                stage.Screen.ShowModalSnapshotPopupV3Async(_popup, token).TrackError();

                // Unlike the bonus controller, no frame pulse is passed to these waits.
                await GameTimer.Wait(_puzzlePuzzleConfig.PuzzleUpdateOpenPopupDelay, cancellationToken: StopToken);
                
                await _popup.UpdatePuzzleAsync(popupData, StopToken);
                // After the update, Previous takes Current's value so the two match; for example,
                // Previous 3 and Current 5 both end up as 5. A cancellation before this point
                // leaves them as they were.
                _progressiveProvider.Previous.currentProgress = _progressiveProvider.Current.currentProgress;
                _regularStateUpdateProgress.SetProgress(null);

                SubscribePopupEvents();
                await GameTimer.Wait(_puzzlePuzzleConfig.PuzzlePopupOnUpdateCloseDelay, cancellationToken: StopToken);
                UnsubscribePopupEvents();
            }
            catch (OperationCanceledException)
            {
                // ignore
            }

            // This runs after both the normal end and a caught OperationCanceledException.
            _popup.Close(Unit.Nothing);
            Complete(Unit.Nothing);
        }
    }
}
