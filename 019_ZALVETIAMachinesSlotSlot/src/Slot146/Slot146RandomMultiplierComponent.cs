/*
 * Drives a random-multiplier reveal. When a request response arrives, it records the multiplier,
 * and if that multiplier is above 1 with a nonzero win, it tells the footer to show the win
 * divided by it. When run, it shows the multiplier popup, waits for the popup's Finished event,
 * then counts the footer win text up to the full win amount. When counting ends, it clears the
 * footer flag, sends the full Win message, resumes the game state machine and reports the popup
 * closed. The footer flag is the state shared between the response handler, Run and the footer's
 * Win handling. Initialize must run before Run, because it creates the launcher and the target
 * point.
 */
using System;
using System.Threading.Tasks;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Components.PopupsComponents;
using ZALVETIA.Machines.Slot.Events;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Shared;
using Evtero;
using Evtero.Ext;
using ReelsEngine;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common.Utils;
using Evtero.Actions.Interval;
using Evtero.Actions;
using Slots.Common.Utils.AnimatePropertyActions;

namespace ZALVETIA.Machines.Slot.Slot.Slot146
{
	internal class Slot146RandomMultiplierComponent : SlotComponent, IRunnerComponent
    {
        private const string PopupScenePath = "slot/popups/multiplayer/scene.object";
        private const string MultiplierPattern = "x{0}";
        private const int CountCoinsDuration = 1000;

        private readonly Slot146FooterComponent _footer;
        /// <summary>
        /// A new source is created for each popup, and OnPopupFinished completes whichever one is
        /// current.
        /// </summary>
        private TaskCompletionSource<bool> _taskCompletionSource;

        private ActionLauncher _actionLauncher;
        private Vector2D _targetPosition;
        private long MultiplierValue
        {
            get;
            set;
        }

        public Slot146RandomMultiplierComponent(Slot146FooterComponent footer)
        {
            _footer = footer;
        }

        public override void Subscribe()
        {
            base.Subscribe();
            GameStateMachine.MakeRequest.ParamedEntered += OnEndMakeRequest;
        }

        public override void Unsubscribe()
        {
            GameStateMachine.MakeRequest.ParamedEntered -= OnEndMakeRequest;
            base.Unsubscribe();
        }

        public override void Initialize()
        {
            base.Initialize();
            _actionLauncher = new ActionLauncher(MachineEnvironment.Game.FramePulse);
            var textBounds = _footer.Footer.SlotFooter.WinText.BoundingRect;
            var halfOfTextSize = new Vector2D(textBounds.X + textBounds.Width / 2f, textBounds.Y + textBounds.Height / 2f);
            // The target is the win text's world position plus the centre of its bounding
            // rectangle. For example, bounds at (10, 20) with size 100 by 40 add (60, 40).
            _targetPosition = new Vector2D(_footer.Footer.SlotFooter.WinText.CalculateLocalToWorld(_footer.Footer.SlotFooter.WinText.TransformModel.WorldTransform.Position)) + halfOfTextSize;
        }

        private void OnEndMakeRequest(SpinResponse current, SpinResponse previous)
        {
            // Falls back to the previous response when the current one is null.
            var spinResult = current ?? previous;
            MultiplierValue = spinResult.RandomEventMultiplier;
            // A multiplier of 1 or less, or a zero win, leaves the footer flag unchanged; only the
            // end of the count-up in Run clears it.
            if (MultiplierValue > 1 && spinResult.WinAmount > 0)
            {
                _footer.IsRandomMultiplierActive = true;
                _footer.MultiplierValue = MultiplierValue;
            }
        }

        public async void Run(ReelsEngine.Awaiter<bool> awaiter)
        {
            // Returns before taking a reference on the awaiter, so the caller does not wait when
            // no multiplier is pending.
            if (!_footer.IsRandomMultiplierActive)
            {
                return;
            }

            // The reference is held through the popup and the count-up and released only after the
            // count-up action has finished.
            awaiter.AddRef();
            await GetPopupAsync();
            // Counts the win text to the full spin win from the response wrapper over
            // CountCoinsDuration.
            var countCoinsAction = _footer.Footer.SlotFooter.WinText.GetAnimateTextLabelDigitActionV3(MachineEnvironment.ResponseWrapper.SpinResult.winAmount, CountCoinsDuration);
            countCoinsAction.Done += () =>
            {
                // The flag is cleared before the Win message is sent: the message is async, and the
                // footer that handles it shows the full amount.
                _footer.IsRandomMultiplierActive = false;
                MachineEnvironment.EventAggregator.SendMessageAsync(new SlotEvents.Win(MachineEnvironment.ResponseWrapper.SpinResult.winAmount, 0));
                // Resume and PopupIsClosed are sent only after the count-up, not when the popup
                // itself finishes. They pair with the PopupIsOpened sent in GetPopupAsync.
                GameStateMachine.Resume();
                MachineEnvironment.EventAggregator.SendMessage<SlotEvents.PopupIsClosed>();
            };
            await _actionLauncher.StartActionAsync(countCoinsAction);
            awaiter.Release();
        }

        private async Task GetPopupAsync()
        {
            // Sent before the popup is created.
            MachineEnvironment.EventAggregator.SendMessage<SlotEvents.PopupIsOpened>();
            var popupText = string.Format(MultiplierPattern, MultiplierValue);
            // A cancellation while waiting is swallowed, so Run still goes on to the count-up and
            // the closing messages.
            try
            {
                using (var multiplierPopup = new Slot146MultiplierPopup(MachineEnvironment.Game, MachineEnvironment.ResourceFactory, PopupScenePath, popupText, _targetPosition, _actionLauncher, MachineEnvironment.SlotParams.SceneVersion))
                {
                    // Created before subscribing and before sending the show event, so Finished
                    // always has a source to complete.
                    _taskCompletionSource = new TaskCompletionSource<bool>();

                    multiplierPopup.Finished += OnPopupFinished;
                    multiplierPopup.SceneObject.CenterSceneFullPosition();
                    MachineEnvironment.EventAggregator.SendMessage(new SlotEvents.ShowNormalEvent(multiplierPopup.SceneObject, _taskCompletionSource));
                    // Completes when the popup's hide animation ends; the using block disposes the
                    // popup after that.
                    await _taskCompletionSource.Task;
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        private void OnPopupFinished()
        {
            // TrySetResult makes a second call for the same source do nothing.
            _taskCompletionSource?.TrySetResult(true);
        }
    }
}
