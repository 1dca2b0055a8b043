/*
 * Shows a progress puzzle popup. It holds a picture whose numbered items open as checkpoints are
 * passed, a countdown to the feature timer's start time, an info panel with the minimum bet, and
 * buttons that close it. The constructor finds the scene parts and wires the click and frame-pulse
 * handlers, and each frame pulse advances the countdown. A caller chooses ShowWithAnimation or
 * ShowWithoutAnimation to set the state. Every close path ends any running animation, detaches the
 * handlers and completes ShowCompletionSource.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ContentSystem.Scenes;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Ext;
using Evtero.Scene.V2;
using Evtero.Scene.V2.Widgets;
using Evtero.Utils;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.Machines;
using Slots.Common.Utils;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Slot.Components.PopupsComponents;

namespace ZALVETIA.Machines.Slot.Slot.Slot152
{
    internal class Slot152ProgressPuzzlePopup : BaseSlotPopup
    {
        private const string DisappearState = "disappear";
        private const string NextState = "next";
        private const string NextAnimState = "next_anim";
        private readonly IFramePulse _framePulse;
        private readonly Button _closeButton;
        private readonly Button _infoButton;
        private readonly Button _startButton;
        private readonly Button _backButton;
        private readonly Button _instructionBackButton;
        private readonly BitmapTextSceneObject _timerScene;
        private Countdown _countdown;
        private readonly SceneObject[] _items;
        private readonly ActionLauncher _actionLauncher;
        private readonly SceneObject _info;
        private long _minBetToActivate;
        private readonly SceneObject _puzzleOpenedTooltip;
        private readonly BitmapTextSceneObject _puzzleOpenedTooltipText;

        public Slot152ProgressPuzzlePopup(Game game, IResourceFactory resourceFactory, string scenePath,
            Slot152ProgressFeatureTimer featureTimer, IFramePulse framePulse,
            System.Threading.CancellationTokenSource cancellationTokenSource, SceneVersion version) : base(game, 
            resourceFactory, scenePath, version)
        {
            _framePulse = framePulse;
            SceneObject.Initialize();
            _info = SceneObject.FindById<SceneObject>("info");
            _closeButton = SceneObject.FindById<Button>("btn_cls");
            _infoButton = SceneObject.FindById<Button>("btn_inf");
            _backButton = SceneObject.FindById<Button>("back_to_game");
            _startButton = SceneObject.FindById<Button>("start");
            _instructionBackButton = _info.FindById<Button>("btn_back");
            _closeButton.Clicked += OnCloseButtonClicked;
            _backButton.Clicked += OnCloseButtonClicked;
            _infoButton.Clicked += OnInfoButtonClicked;
            _startButton.Clicked += OnCloseButtonClicked;
            _instructionBackButton.Clicked += OnInstructionBackButtonClicked;
            _timerScene = SceneObject.FindById<BitmapTextSceneObject>("timer_txt");
            // Items are collected by the item_{0} pattern, and their array index is what both show
            // methods compare against checkpoint indexes.
            _items = Utils.FindAllByPattern(SceneObject, "item_{0}").Cast<SceneObject>().ToArray();
            _puzzleOpenedTooltip = SceneObject.FindById<SceneObject>("WinCont");
            // The tooltip is optional: its text is looked up only when the tooltip exists, and
            // ShowWithAnimation checks the tooltip before using either.
            _puzzleOpenedTooltipText = _puzzleOpenedTooltip?.FindById<BitmapTextSceneObject>("WinTxt");
            // Remaining time is the feature timer's start minus the current local time. The tick
            // callback writes it with total hours, and the end callback writes zero.
            _countdown = new Countdown(() => featureTimer.StartDateTime - DateTime.Now, i =>
            {
                _timerScene.TextRenderer.Text = i.ToTimeWithTotalHoursString();
            }, () =>
            {
                _timerScene.TextRenderer.Text = TimeSpan.Zero.ToTimeWithTotalHoursString();
            });
            _framePulse.FramePulsate += OnFramePulsate;
            _actionLauncher = new ActionLauncher(framePulse, cancellationTokenSource);
        }

        private void OnInstructionBackButtonClicked()
        {
            _info.PostStateMachineEvent("hide");
        }

        private void OnInfoButtonClicked()
        {
            _info.PostStateMachineEvent("show_instraction");
            // The stored minimum bet is written when the panel opens, so it shows the value from
            // the last show call.
            _info.FindById<BitmapTextSceneObject>("txt_coins").TextRenderer.Text = _minBetToActivate.ToCommaSeparatedString();
        }

        /// <summary>
        /// The close, back and start buttons all end here, and Close calls it too.
        /// </summary>
        private void OnCloseButtonClicked()
        {
            if (_actionLauncher != null && _actionLauncher.Started)
            {
                _actionLauncher.End();
            }
            Unsubscribe();
            ShowCompletionSource.TrySetResult(true);
        }

        private void OnFramePulsate(float f)
        {
            _countdown?.Update();
        }

        private void Unsubscribe()
        {
            // Removing a handler that is no longer attached has no effect on a C# event, so
            // Dispose after a close finds nothing left to remove.
            _closeButton.Clicked -= OnCloseButtonClicked;
            _startButton.Clicked -= OnCloseButtonClicked;
            _backButton.Clicked -= OnCloseButtonClicked;
            _infoButton.Clicked -= OnInfoButtonClicked;
            _instructionBackButton.Clicked -= OnInstructionBackButtonClicked;
            _framePulse.FramePulsate -= OnFramePulsate;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Unsubscribe();
                // Dropping the countdown turns any late frame pulse into a no-op through the null
                // check in OnFramePulsate.
                _countdown = null;
            }
            base.Dispose(disposing);
        }

        public void ShowWithAnimation(int relativeProgress, double minBetToActivate, int nextProgressiveSize, int pictureIndex, int? nextCheckpointIndex, int passedProgressiveSize, int passedCheckpointIndex, double puzzleOpeningPrizeValue)
        {
            // The fractional part is dropped, so 1500.9 becomes 1500.
            _minBetToActivate = (long)minBetToActivate;
            // Actions are queued in list order: the picture state first, then the item updates,
            // then the minigame start when no checkpoint follows.
            var actions = new List<AbstractIntervalAction>
            {
                new FuncIntervalAction(() => SceneObject.PostStateMachineEvent($"show_{pictureIndex}"))
            };
            for (int i = 0; i < _items.Length; i++)
            {
                var closureI = i; //as i is accessible in closure
                // Example with five items, passed index 1, next index 2, passed size 10 and
                // progress 3 of 20: item 0 hides, and item 1 shows 10/10 and disappears. The
                // tooltip follows if present, then item 2 shows 3/20 with next_anim, and items 3
                // and 4 are left untouched.
                if (closureI < passedCheckpointIndex)
                {
                    actions.Add(new FuncIntervalAction(() => _items[closureI].PostStateMachineEvent("hide")));
                }
                else if (closureI == passedCheckpointIndex)
                {
                    actions.Add(new FuncIntervalAction(() => SetText(_items[closureI],
                        $"{passedProgressiveSize}/{passedProgressiveSize}")));
                    actions.Add(_items[closureI].PostStateMachineEventAndWait(DisappearState));
                    // The prize tooltip appears only when another checkpoint follows. With a null
                    // next index, the minigame start event is queued instead.
                    if (nextCheckpointIndex != null && _puzzleOpenedTooltip != null)
                    {
                        actions.Add(new FuncIntervalAction(() => _puzzleOpenedTooltipText.TextRenderer.Text = puzzleOpeningPrizeValue.ToShortenedString()));
                        actions.Add(_puzzleOpenedTooltip.PostStateMachineEventAndWait("on"));
                    }
                }
                else if (nextCheckpointIndex != null && closureI == nextCheckpointIndex.Value)
                {
                    actions.Add(new FuncIntervalAction(() => SetText(_items[closureI], $"{relativeProgress}/{nextProgressiveSize}")));
                    actions.Add(_items[closureI].PostStateMachineEventAndWait(NextAnimState));
                }
            }

            if (nextCheckpointIndex == null)
            {
                actions.Add(new FuncIntervalAction(() => SceneObject.PostStateMachineEvent($"start_minigame_{pictureIndex}")));
            }

            // The launcher call is not awaited, so this method returns while the sequence runs.
            // Closing ends the sequence if it is still started.
            _actionLauncher.StartActionsAsync(actions);
        }

        /// <summary>
        /// Sets the final state directly, with no sequence. Items before the next checkpoint hide,
        /// that item gets the next state and its text, and later items are left as they are.
        /// </summary>
        public void ShowWithoutAnimation(int relativeProgress, double minBetToActivate, int nextProgressiveSize, int pictureIndex, int nextCheckpointIndex)
        {
            SceneObject.PostStateMachineEvent($"show_{pictureIndex}");
            _minBetToActivate = (long)minBetToActivate;
            for (int i = 0; i < _items.Length; i++)
            {
                if (i < nextCheckpointIndex)
                {
                    _items[i].PostStateMachineEvent("hide");
                }
                else if (i == nextCheckpointIndex)
                {
                    _items[i].PostStateMachineEvent(NextState);
                    SetText(_items[i], $"{relativeProgress}/{nextProgressiveSize}");
                }
            }
        }

        private void SetText(SceneObject item, string text)
        {
            // Each item must contain an item_txt child.
            item.FindById<BitmapTextSceneObject>("item_txt").TextRenderer.Text = text;
        }

        public void Close()
        {
            OnCloseButtonClicked();
        }
    }
}
