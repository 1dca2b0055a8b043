/*
 * Shows the autumn chase's progress and plays the gain from the last showing. InitContent hands
 * over the tooltip controller, which InitializeData then uses, so InitContent has to come first.
 * InitializeData keeps the challenge and the gain, shows the progress minus the gain, starts the
 * countdown and wires the info button. When the popup opens, HandlePopupOpen awaits the progress
 * animation, shows the full progress and raises UpdateProgress. Closing or disposing cancels the
 * shared token. A pending animation then stops without that update.
 */
using System;
using System.Threading;
using ZALVETIA.Common.Model.Challenges;
using ZALVETIA.Common.Model.Challenges.Chase;
using ZALVETIA.Common.UI.UserInterface.Challenges.Chase;
using ZALVETIA.Common.UI.UserInterface.Popups;
using Evtero.Ext;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.API.Model.Collectibles;
using Slots.Common.API.Model.LotteryTickets;
using Slots.Common.Scene.Resources;
using Slots.Common.Timer;
using Slots.Common.Utils;

namespace ZALVETIA.Common.UI.UserInterface.Challenges.AutumnChase
{
    /// <summary>
    /// The autumn chase's popup: the chase's progress against its goal, the time left, and the
    /// info button that shows the scores tooltip. A gain since the last showing plays the
    /// progress animation once the popup is open, from the value before the gain to the new one,
    /// and then raises UpdateProgress.
    /// </summary>
    [SceneResource("AutumnChase/AutumnChasePopup/sceneMain.object")]
    public class AutumnChasePopup : PopupV3Layout<bool>, IChallengeChasePopup
    {
        /// <summary>
        /// One source for the popup's whole life. It is cancelled on close and on dispose and is
        /// never replaced in this class.
        /// </summary>
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();

        private ChallengeChaseTooltipController<AutumnChaseTooltipUiControl> _tooltipController;
        private ChallengeInfo _challengeInfo;
        private CountdownWrapper _countdownWrapper;
        /// <summary>
        /// The points gained since the last showing; 0 or less plays no animation.
        /// </summary>
        private int _progressGain;

        protected ControlNode _rootStm;
        protected ContainerNode _topPanelHolder;
        protected ContainerNode _tooltipsPlaceholder;
        protected ControlNode _progressStates;
        protected ProgressBarNode _progressBar;
        protected BitmapTextNode _progressValueTxt;
        protected BitmapTextNode _totalValueTxt;
        protected BitmapTextNode _timerTxt;
        protected ButtonNode _closeBtn;
        protected ButtonNode _info;

        public event Action UpdateProgress;

        public ContainerNode TopPanelHolder => _topPanelHolder;

        public AutumnChasePopup(ContainerNode root) : base(root)
        {
            OnOpened += HandlePopupOpen;
            OnClosed += OnPopupClosed;
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            _closeBtn.Clicked += Close;
        }

        public void InitContent(ChallengeChaseTooltipController<AutumnChaseTooltipUiControl> tooltipController)
        {
            _tooltipController = tooltipController;
        }

        public void InitializeData(ChallengeInfo challengeInfo, CountdownWrapper countdown, ChestInfo chestInfo, Package ticketsInfo, int progressGain, bool showCompleteAnimation)
        {
            _challengeInfo = challengeInfo;
            _countdownWrapper = countdown;
            _progressGain = progressGain;

            // The display starts from the value before the gain: progress 1200 with a gain of 200
            // shows 1000 now, and 1200 after the open animation.
            ShowProgress(challengeInfo.GetChaseProgress() - progressGain);
            _totalValueTxt.TextRenderer.Text = challengeInfo.GetChaseGoal().ToShortenedString(4);

            // Without a remaining date the timer keeps its scene text.
            if (challengeInfo.DateRemaining.HasValue)
                _countdownWrapper.Initialize(UpdateTimer, challengeInfo.DateRemaining);

            // The complete state is sent right away, even when a gain animation is still to play
            // on open.
            if (showCompleteAnimation || challengeInfo.IsCompleted)
                ProgressStates_Complete();

            // The lambda captures this challengeInfo. Each call adds one more handler, so call
            // InitializeData once per popup.
            _info.Clicked += () => _tooltipController.Show(challengeInfo.ScoresData);
            _tooltipController.Initialize(_rootStm, _tooltipsPlaceholder);
        }

        private void ShowProgress(double progress)
        {
            var goal = _challengeInfo.GetChaseGoal();
            _progressValueTxt.TextRenderer.Text = progress.ToShortenedString(4);
            // The bar holds the share of the goal, clamped to 0..1 and scaled to the bar's Max.
            // 1000 of 4000 with a Max of 100 gives 25. A gain larger than the progress clamps to
            // 0, and a goal of 0 leaves the bar empty instead of dividing by zero.
            _progressBar.Numeric.Value = goal > 0
                ? (float)Math.Clamp(progress / goal, 0d, 1d) * _progressBar.Numeric.Max
                : 0f;
        }

        private void UpdateTimer(TimeSpan remainingTime)
        {
            // With a day or more left it shows days and hours: 2 days 5 hours reads "2d 05h".
            // Under a day it shows the time: 3h 4m 5s reads "03:04:05".
            _timerTxt.TextRenderer.Text = remainingTime.Days >= 1
                ? $"{remainingTime.Days}d {remainingTime:hh}h"
                : $"{remainingTime:hh\\:mm\\:ss}";
        }

        /// <summary>
        /// Runs from OnOpened, so the gain animation only starts once the popup is open.
        /// </summary>
        private async void HandlePopupOpen()
        {
            // Also returns when the popup opens before InitializeData has stored a challenge.
            if (_challengeInfo == null || _progressGain <= 0)
                return;

            try
            {
                // Closing or disposing cancels this wait. A cancellation that surfaces as
                // OperationCanceledException lands in the empty catch, so the final progress and
                // UpdateProgress are then skipped.
                await _progressStates.PostStateMachineEventAsync(States.Progress, _cts.Token);
                ShowProgress(_challengeInfo.GetChaseProgress());
                UpdateProgress?.Invoke();
            }
            catch (OperationCanceledException)
            { }
        }

        private void OnPopupClosed(bool result) => _cts.Cancel();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _cts.Cancel();
                _tooltipController?.Dispose();
            }

            base.Dispose(disposing);
        }

        public void ProgressStates_Complete() => _progressStates.StateMachine.SendEvent(States.Complete);

        public void CloseBtn_Up() => _closeBtn.StateMachine.SendEvent(States.Up);

        /// <summary>
        /// _rootStm has to be found first, and the bar and value texts after _progressStates, since
        /// each lookup searches under its parent.
        /// </summary>
        protected override void InitializeComponents()
        {
            _rootStm = _sceneObject.FindById<ControlNode>("rootStm");
            _topPanelHolder = _rootStm.FindById<ContainerNode>("topPanelHolder");
            _tooltipsPlaceholder = _rootStm.FindById<ContainerNode>("tooltipsPlaceholder");
            _progressStates = _rootStm.FindById<ControlNode>("progressStates");
            _progressBar = _progressStates.FindById<ProgressBarNode>("progressBar");
            _progressValueTxt = _progressStates.FindById<BitmapTextNode>("progressValueTxt");
            _totalValueTxt = _progressStates.FindById<BitmapTextNode>("totalValueTxt");
            _timerTxt = _rootStm.FindById<BitmapTextNode>("timerTxt");
            _closeBtn = _rootStm.FindById<ButtonNode>("closeBtn");
            _info = _rootStm.FindById<ButtonNode>("info");
            base.InitializeComponents();
        }

        public static class States
        {
            public const string Progress = "progress";
            public const string Complete = "complete";
            public const string Up = "up";
        }
    }
}
