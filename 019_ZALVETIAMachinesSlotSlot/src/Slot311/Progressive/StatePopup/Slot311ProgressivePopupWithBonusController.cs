/*
 * Runs the bonus variant of the progressive popup as a timed sequence. It shows the popup without
 * awaiting it, waits the configured open delay, plays the bonus puzzle update, resets the current
 * progress to zero, listens to popup events for the close delay, and then closes the popup and
 * completes. A cancellation of StopToken during any wait or the update skips the remaining steps,
 * but the popup is still closed and the controller still completes.
 */
using System;
using ZALVETIA.Machines.Shared.Slot;
using ZALVETIA.Machines.Slot.Slot.Slot311.Config.Puzzle;
using Evtero;
using Slots.Common.Helpers;
using Slots.Common.Machines.Resources;
using Slots.Common.StagesBase;

namespace ZALVETIA.Machines.Slot.Slot.Slot311.Progressive.StatePopup
{
    public class Slot311ProgressivePopupWithBonusController : Slot311ProgressivePopupControllerBase
    {
        private readonly IFramePulse _framePulse;
        private readonly Slot311PuzzleConfig _puzzlePuzzleConfig;
        private readonly Slot311ProgressiveProvider _progressiveProvider;

        public Slot311ProgressivePopupWithBonusController(
            IFramePulse framePulse,
            ICurrentSlotIdStorage slotIdStorage,
            IStageHolder stageHolder,
            ISlotUiControlFactory slotUiControlFactory,
            Slot311PuzzleConfig puzzlePuzzleConfig,
            Slot311ProgressiveStatePopupDto popupDto,
            Slot311ProgressiveProvider progressiveProvider) : base(
            slotIdStorage,
            stageHolder,
            slotUiControlFactory,
            popupDto)
        {
            _framePulse = framePulse;
            _puzzlePuzzleConfig = puzzlePuzzleConfig;
            _progressiveProvider = progressiveProvider;
        }
        
        protected override async void OnStart()
        {
            base.OnStart();
            
            try
            {
                // A null popup returns from the whole method, so neither Close nor Complete below
                // is reached on this path.
                if (_popup == null)
                    return;

                var stage = _stageHolder.CurrentStage;

                var token = stage.StageCancellationToken;
                // The show call is not awaited, so the delays start while the popup opens; its
                // errors go through TrackError, and it is bound to the stage token instead of
                // StopToken.
                stage.Screen.ShowModalSnapshotPopupV3Async(_popup, token).TrackError();

                await GameTimer.Wait(_puzzlePuzzleConfig.PuzzleUpdateOpenPopupDelay, _framePulse, cancellationToken: StopToken);

                await _popup.UpdatePuzzleWithBonusAsync(StopToken);

                // The progress is zeroed only once the bonus update has completed, so a
                // cancellation before this point leaves it unchanged.
                _progressiveProvider.Current.currentProgress = 0;
                // Popup events are handled only during the close delay, between this call and the
                // unsubscribe below.
                SubscribePopupEvents();
                await GameTimer.Wait(_puzzlePuzzleConfig.PuzzlePopupOnUpdateCloseDelay, _framePulse, cancellationToken: StopToken);
                UnsubscribePopupEvents();
                
            }
            catch (OperationCanceledException)
            {
                // ignore
            }

            // This is reached both after the normal sequence and after a caught cancellation.
            _popup.Close(Unit.Nothing);
            Complete(Unit.Nothing);
        }
    }
}
