/*
 * Drives a bomb-collection progress panel: it shows a "current/required" counter, an eleven-bomb
 * progress bar, a timed countdown and two tooltips, and forwards its three button clicks as public
 * events. Animated updates run as awaited steps: a collect animation that completes when its
 * "bombFlew" event fires, then a counter tween and a bar update run side by side, then an optional
 * finish pause. All async work shares one cancellation source, which is cancelled only in Dispose,
 * so every pending animation ends once the panel is disposed. Each tooltip is hidden by a
 * single-shot timer or by the first touch anywhere on screen, whichever comes first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Events.Filters;
using Evtero.Ext;
using Evtero.Fsm;
using Evtero.Input;
using Evtero.Renderers;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Evtero.Utils;
using Nito.AsyncEx;
using Slots.Common;
using Slots.Common.Models;
using Slots.Common.Screen;
using Slots.Common.Scene.Resources;
using XLog;

namespace ZALVETIA.Common.UI.UserInterface.Contests.Panels.ColumbusStrike
{
    /// <summary>
    /// Binds the control to its scene object; every node field below is looked up from that object
    /// in InitializeComponents.
    /// </summary>
    [SceneResource("ColumbusStrike/ProgressionPanel/progressionPanel@.object")]
    public class ColumbusStrikeProgressPanelUiControl : UiControl
    {
        /// <summary>
        /// Passed as the tween duration to UpdateCounterAsync when the counter counts up to a new
        /// value.
        /// </summary>
        private const int BombsCountingDuration = 400;

        /// <summary>
        /// Pause passed to GameTimer.Wait after an update that fills the bar.
        /// </summary>
        private const int FinishDelay = 500;

        /// <summary>
        /// 6 * 1000 = 6000, the length of both single-shot tooltip timers.
        /// </summary>
        private const int TooltipShowDelayMs = 6 * 1000;

        private readonly GameTimer _tooltipTimer;

        private readonly GameTimer _doubleBombTooltipTimer;

        /// <summary>
        /// Shared by ItemCollectAsync, which creates it, the "bombFlew" filter, which completes and
        /// clears it, and Dispose, which cancels it; it is null whenever no collect animation is
        /// pending.
        /// </summary>
        private TaskCompletionSource _taskSource;
        
        public event Action BtnGoToBoardClicked;

        public event Action BtnShowOfferClicked;

        public event Action BtnTutorialClicked;
        
        /// <summary>
        /// One source for every awaited animation in the panel; it is cancelled only in Dispose,
        /// after which any further post on this token ends as cancelled.
        /// </summary>
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();

        /// <summary>
        /// Written by SetMinBet and read only when ShowTooltip fills the disabled-mode tooltip
        /// text.
        /// </summary>
        private long _minBetValue;

        public float Offset => BoundingRect.Width;

        private ProgressBar _columbusProgressBar;

        /// <summary>
        /// Set before the state posts in SetEnabledPanelMode and SetDisabledPanelMode, so any call
        /// made while those awaits are pending already sees the new mode.
        /// </summary>
        public bool IsDisabledMode { get; private set; }

        /// <summary>
        /// Both timers are created here and are never replaced; handlers are attached to them only
        /// while a tooltip is on screen.
        /// </summary>
        public ColumbusStrikeProgressPanelUiControl(ContainerNode rootNode) : base(rootNode)
        {
            _tooltipTimer = new GameTimer(TooltipShowDelayMs, GameTimer.TimerMode.Single);
            _doubleBombTooltipTimer = new GameTimer(TooltipShowDelayMs, GameTimer.TimerMode.Single);
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            // These subscriptions are removed again in Dispose; UpdateProgressAsync and
            // ShowMaxedOutAnimAsync also detach and re-attach the Go To Board handler for the
            // length of their animations.
            _btnGoToBoard.Clicked += GoToBoardEventInvoke;
            _btnDoubleBomb.Clicked += ShowOfferEventInvoke;
            _infoBtn.Clicked += TutorialClickedEventInvoke;

            SubscribeOnAnimEvent();
            InitProgressBar();
        }

        private void InitProgressBar()
        {
            // Each Bomb gets the show, shown and hide state senders of one bomb node, listed from
            // bomb1 to bomb11; the ProgressBar receives this list with FramePulse and keeps it for
            // its own updates.
            var progressBarBombs = new List<Bomb>
            {
                new Bomb(Bomb1_Show, Bomb1_Shown, Bomb1_Hide),
                new Bomb(Bomb2_Show, Bomb2_Shown, Bomb2_Hide),
                new Bomb(Bomb3_Show, Bomb3_Shown, Bomb3_Hide),
                new Bomb(Bomb4_Show, Bomb4_Shown, Bomb4_Hide),
                new Bomb(Bomb5_Show, Bomb5_Shown, Bomb5_Hide),
                new Bomb(Bomb6_Show, Bomb6_Shown, Bomb6_Hide),
                new Bomb(Bomb7_Show, Bomb7_Shown, Bomb7_Hide),
                new Bomb(Bomb8_Show, Bomb8_Shown, Bomb8_Hide),
                new Bomb(Bomb9_Show, Bomb9_Shown, Bomb9_Hide),
                new Bomb(Bomb10_Show, Bomb10_Shown, Bomb10_Hide),
                new Bomb(Bomb11_Show, Bomb11_Shown, Bomb11_Hide)
            };

            _columbusProgressBar = new ProgressBar(FramePulse, progressBarBombs);
        }
        
        private void SubscribeOnAnimEvent()
        {
            // Clearing first leaves this filter as the only one on the node, so a second call
            // replaces it rather than adding a second filter that would fire alongside it.
            _itemCollect.EventFilters.Clear();
            _itemCollect.EventFilters.Add(new EventFilterByEventName("bombFlew", () =>
            {
                // Completes the task that ItemCollectAsync handed out, releasing the await in
                // UpdateProgressAsync; clearing the field afterwards makes a later "bombFlew"
                // event with no pending collect do nothing.
                _taskSource?.TrySetResult();
                _taskSource = null;
            }));
        }

        private void GoToBoardEventInvoke()
        {
            BtnGoToBoardClicked?.Invoke();
        }

        private void ShowOfferEventInvoke()
        {
            BtnShowOfferClicked?.Invoke();
        }
        
        private void TutorialClickedEventInvoke()
        {
            BtnTutorialClicked?.Invoke();
        }

        /// <summary>
        /// Fire-and-forget (async void): callers cannot await it, and a cancelled show returns
        /// without attaching handlers. A positive progress means the player has already started
        /// collecting, so the hint is only shown at zero progress.
        /// </summary>
        public async void ShowTooltip(double currentProgress = 0)
        {
            if (currentProgress > 0)
                return;

            // Content is chosen before the show starts, so the tooltip opens with the right
            // variant; only the disabled variant carries the minimum bet, which comes from the
            // last SetMinBet call.
            if (IsDisabledMode)
            {
                TooltipContent_Disabled();
                _minBetTxt.TextRenderer.Text = _minBetValue.ToCommaSeparatedString();
            }
            else
            {
                TooltipContent_Default();
            }
            
            try
            {
                await _tooltip.PostStateMachineEventAsync(States.Show, _cts.Token);
            }
            catch (OperationCanceledException)
            {
                return;
            }

            // The 6000 timer and a touch anywhere both end in OnTooltipTimerElapsed, and
            // StopTooltipTimer removes both handlers there, so whichever fires first hides the
            // tooltip and the other then stays silent.
            _tooltipTimer.Elapsed += OnTooltipTimerElapsed;
            _tooltipTimer.Start();

            Game.Platform.TouchPanel.Down += OnTouchAnywhere;
        }

        private void OnTouchAnywhere(Touch touch)
        {
            OnTooltipTimerElapsed();
        }

        private void OnTooltipTimerElapsed()
        {
            StopTooltipTimer();
            Tooltip_Hide();
        }

        /// <summary>
        /// Used both on hide and in Dispose; removing the touch handler when it is not attached
        /// does nothing for a standard C# event, so this can run at any time.
        /// </summary>
        private void StopTooltipTimer()
        {
            Game.Platform.TouchPanel.Down -= OnTouchAnywhere;

            if (_tooltipTimer != null)
            {
                _tooltipTimer.Stop();
                _tooltipTimer.Elapsed -= OnTooltipTimerElapsed;       
            }
        }

        /// <summary>
        /// Sets the panel at once with no animation, unlike UpdateProgressAsync; in disabled mode
        /// the progress state is left as it is.
        /// </summary>
        public void SetProgress(int currentAmountOfBombs, int requiredAmountOfBombs)
        {
            if (!IsDisabledMode)
                GameProgress_Active();
            
            // For example 3 and 11 give "3/11"; the counter then gets the static state, while 11
            // of 11, or any count above the required one, gets the full state.
            _bombCounter.TextRenderer.Text = $"{currentAmountOfBombs}/{requiredAmountOfBombs}";

            _columbusProgressBar.SetProgress(currentAmountOfBombs, requiredAmountOfBombs);

            if (currentAmountOfBombs < requiredAmountOfBombs)
                BombCounterAnim_Static();
            else
                BombCounterAnim_Full();

            // The bar's value decides whether the hint appears, so the tooltip shows only while
            // the bar reports zero progress.
            ShowTooltip(_columbusProgressBar.Value);
        }

        public void InitProgressIcon(WebImageNode renderTargetIcon)
        {
            _renderTargetIcon.AddChild(renderTargetIcon);
        }

        public void InitTooltip(WebImageNode tooltip)
        {
            _progressTooltipMessage.AddChild(tooltip);
        }

        public void InitExtraPicksIndication(WebImageNode extraPickIcon, int extraPicksAmount)
        {
            SetExtraPicksAmount(extraPicksAmount);
        }

        public void SetExtraPicksAmount(int extraPicksAmount)
        {
            // The number is written through TextLineRenderer, while the panel's other labels use
            // TextRenderer.
            _pickNumber.TextLineRenderer.Text = $"{extraPicksAmount}";
        }

        public void InitLogo(WebImageNode logo)
        {
        }

        /// <summary>
        /// Picks between the hours layout and the days layout and fills in only the labels of the
        /// chosen layout.
        /// </summary>
        public void UpdateDoubleBombTimer(TimeSpan timeSpan)
        {
            // A negative span leaves the labels unchanged from the last update.
            if (timeSpan.TotalDays < 0)
                return;

            // Under a full day with time still left, the hours layout is used: 1 h 30 min gives
            // "01", "30" and "00" for hours, minutes and seconds.
            if (timeSpan.Days == 0 && timeSpan.TotalHours > 0)
            {
                Timer_Hours();
                _txtHours.TextRenderer.Text = $"{timeSpan.Hours:00}";
                _txtMinutes.TextRenderer.Text = $"{timeSpan.Minutes:00}";
                _txtSeconds.TextRenderer.Text = $"{timeSpan.Seconds:00}";
            }
            else
            {
                // Every other non-negative span lands here, including exactly zero, which shows "0
                // DAY".
                Timer_Days();
                var totalDays = timeSpan.TotalDays;
                // Days are rounded up: 1.2 days gives "2 DAYS", 2.5 days gives "3 DAYS", and
                // exactly 1 day gives "1 DAY" because the plural needs more than one day.
                _txtDays.TextRenderer.Text = Math.Ceiling(totalDays).ToString(CultureInfo.InvariantCulture) +
                                            (totalDays > 1 ? " DAYS" : " DAY");
            }
        }

        /// <summary>
        /// Animated update in three awaited phases: the collect animation, then the counter tween
        /// and the bar update together, then a finish pause only when the bar is full.
        /// </summary>
        public async Task UpdateProgressAsync(int currentAmountOfBombs, int requiredAmountOfBombs)
        {
            // Go To Board clicks are not forwarded while the animations run; the handler is
            // re-attached only after every await below has completed.
            _btnGoToBoard.Clicked -= GoToBoardEventInvoke;
            
            Log.Info($"{nameof(UpdateProgressAsync)} : Progress updated to currentValue = {currentAmountOfBombs} from totalValue = {requiredAmountOfBombs}");
            
            _itemCollect.DrawOrder = int.MaxValue;
            // Finishes when the "bombFlew" event fires on the collect node, or ends as cancelled
            // if Dispose runs first.
            await ItemCollectAsync();

            // The start value is read from the bar before its update begins, so the counter counts
            // from the count the bar held before this call up to the new count.
            var counter =
                UpdateCounterAsync(_columbusProgressBar.CurrentAmountOfBombs, currentAmountOfBombs,
                    BombsCountingDuration, _cts.Token);
            var progress = _columbusProgressBar.UpdateProgressAsync(currentAmountOfBombs, requiredAmountOfBombs,
                _cts.Token);

            // Both tasks use the shared token, so disposing the panel ends the wait here as
            // cancelled.
            await Task.WhenAll(counter, progress);

            // For example 11 of 11 waits for the finish pause, while 0 of 0 skips it because the
            // required count must be positive.
            if (currentAmountOfBombs >= requiredAmountOfBombs && requiredAmountOfBombs > 0)
                await GameTimer.Wait(FinishDelay, FramePulse, _cts.Token);

            _btnGoToBoard.Clicked += GoToBoardEventInvoke;
        }
        
        /// <summary>
        /// Plays the max-out collect animation and then the counter's full animation one after the
        /// other, with Go To Board clicks held back until both complete.
        /// </summary>
        public async Task ShowMaxedOutAnimAsync()
        {
            _btnGoToBoard.Clicked -= GoToBoardEventInvoke;
            _itemCollect.DrawOrder = int.MaxValue;
            await _itemCollect.PostStateMachineEventAsync(States.MaxOut, _cts.Token);
            await _bombCounterAnim.PostStateMachineEventAsync(States.FullAnim, _cts.Token);
            _btnGoToBoard.Clicked += GoToBoardEventInvoke;
        }

        /// <summary>
        /// Tweens an integer from one count to the other over the given duration on FramePulse,
        /// writing each step to the counter label, and then posts the dynamic state to the counter
        /// node.
        /// </summary>
        private async Task UpdateCounterAsync(int from, int to, float duration, CancellationToken cancellationToken)
        {
            var activator = new ActionActivator(FramePulse, null);
            var taskSource = new TaskCompletionSource();

            var animation = new InterpolateIntervalAction<int>().WithParameters(
                    duration,
                    from,
                    to,
                    MathHelper.LinearInterpolation)
                .WithTimeFunction(Evtero.Utils.Tweeners.Linear.LinearOnUnitIntervalDelegate);

            // On cancellation this callback unhooks the label writer, ends the tween, stops the
            // activator and cancels the task; the await below then throws, so the dynamic state is
            // never posted.
            using (cancellationToken.Register(() =>
            {
                animation.ValueChange -= UpdateCounterText;
                animation.End();
                activator.Stop();
                taskSource.TrySetCanceled();
            }))
            {
                animation.ValueChange += UpdateCounterText;
                // Normal completion comes only from the tween's Done event.
                animation.Done += () => taskSource.TrySetResult();

                activator.Action = animation;
                activator.Start();

                // The registration stays alive only for this await; leaving the using block
                // disposes it, so a cancellation after the tween is done no longer runs the
                // cleanup above.
                await taskSource.Task;
            }

            activator.Stop();
            await _bombCounterAnim.PostStateMachineEventAsync(States.Dynamic, cancellationToken);
        }

        private void UpdateCounterText(int currentAmountOfBombs)
        {
            // Uses the required count held by the progress bar, so the label's total matches the
            // bar and not the required count passed to UpdateProgressAsync.
            _bombCounter.TextRenderer.Text = $"{currentAmountOfBombs}/{_columbusProgressBar.RequiredAmountOfBombs}";       
        }

        private Task ItemCollectAsync()
        {
            // The field is set before the collect animation is turned on, so a "bombFlew" event
            // that arrives right away still finds a task to complete.
            _taskSource = new TaskCompletionSource();

            ItemCollect_On();
            return _taskSource.Task;
        }

        public void InitializeTutorialButton()
        {
            _infoBtn.Hidden = false;
        }

        private static readonly Logger Log =
            LogManager.Default.GetLogger(nameof(ColumbusStrikeProgressPanelUiControl));

        /// <summary>
        /// Cancelling the shared source and the pending collect task comes first and runs even when
        /// disposing is false, so awaits still pending on this panel end as cancelled.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            _cts.Cancel();
            _taskSource?.TrySetCanceled();

            if (disposing)
            {
                // Handler removal and timer shutdown happen only on an explicit dispose.
                _btnGoToBoard.Clicked -= GoToBoardEventInvoke;
                _btnDoubleBomb.Clicked -= ShowOfferEventInvoke;
                _infoBtn.Clicked -= TutorialClickedEventInvoke;

                StopTooltipTimer();
                StopDoubleBombTooltipTimer();
            }

            base.Dispose(disposing);
        }
        
        /// <summary>
        /// The three posts run one after the other, and the tooltip check comes last, so a tooltip
        /// shown here opens with the default content.
        /// </summary>
        public async void SetEnabledPanelMode()
        {
            IsDisabledMode = false;
            await _gameProgress.PostStateMachineEventAsync(States.Active);
            await _btnGoToBoard.PostStateMachineEventAsync(States.Up);
            await _btnDoubleBomb.PostStateMachineEventAsync(States.Up);
            ShowTooltip(_columbusProgressBar.Value);
        }

        /// <summary>
        /// Unlike enabling, this shows no tooltip; a later ShowTooltip or SetProgress call opens
        /// the disabled variant with the minimum bet.
        /// </summary>
        public async void SetDisabledPanelMode()
        {
            IsDisabledMode = true;
            await _gameProgress.PostStateMachineEventAsync(States.Disabled);
            await _btnGoToBoard.PostStateMachineEventAsync(States.Dis);
            await _btnDoubleBomb.PostStateMachineEventAsync(States.Dis);
        }

        public void SetMinBet(long betValue)
        {
            _minBetValue = betValue;
        }

        /// <summary>
        /// Stopping first detaches any handlers left from an earlier show, so calling this twice in
        /// a row does not leave two touch handlers attached.
        /// </summary>
        public async void ShowDoubleBombTooltip()
        {
            StopDoubleBombTooltipTimer();

            try
            {
                await _tooltipDoubleBombs.PostStateMachineEventAsync(States.Show, _cts.Token);
            }
            catch (OperationCanceledException)
            {
                return;
            }

            // The same 6000 timeout and touch-anywhere pattern as ShowTooltip, with its own timer
            // and handlers so the two tooltips hide independently.
            _doubleBombTooltipTimer.Elapsed += OnDoubleBombTooltipTimerElapsed;
            _doubleBombTooltipTimer.Start();

            Game.Platform.TouchPanel.Down += OnDoubleBombTooltipTouchAnywhere;
        }

        /// <summary>
        /// Public hide that also runs on timeout and on touch, so a manual hide detaches the timer
        /// and touch handlers too.
        /// </summary>
        public void HideDoubleBombTooltip()
        {
            StopDoubleBombTooltipTimer();

            TooltipDoubleBombs_Hide();
        }

        private void OnDoubleBombTooltipTouchAnywhere(Touch touch)
        {
            OnDoubleBombTooltipTimerElapsed();
        }

        private void OnDoubleBombTooltipTimerElapsed()
        {
            HideDoubleBombTooltip();
        }

        private void StopDoubleBombTooltipTimer()
        {
            Game.Platform.TouchPanel.Down -= OnDoubleBombTooltipTouchAnywhere;

            if (_doubleBombTooltipTimer != null)
            {
                _doubleBombTooltipTimer.Stop();
                _doubleBombTooltipTimer.Elapsed -= OnDoubleBombTooltipTimerElapsed;
            }
        }

        /// <summary>
        /// Event names posted through PostStateMachineEventAsync; the SendEvent helpers below pass
        /// the same names as string literals, so a renamed state must be changed in both places.
        /// </summary>
        public static class States
        {
            public const string Active = "active";
            public const string FullBar = "fullBar";
            public const string Disabled = "disabled";
            public const string Hide = "hide";
            public const string Show = "show";
            public const string Shown = "shown";
            public const string Static = "static";
            public const string Dynamic = "dynamic";
            public const string FullAnim = "full_anim";
            public const string Full = "full";
            public const string Up = "up";
            public const string Dis = "dis";
            public const string Buy = "buy";
            public const string Extend = "extend";
            /// <summary>
            /// Unlike the other names, these two start with a capital letter, and the hours and
            /// days helpers send them with the same casing.
            /// </summary>
            public const string Days = "Days";
            public const string Hours = "Hours";
            public const string Default = "default";
            public const string Off = "off";
            public const string On = "on";
            public const string MaxOut = "max_out";
        }

        /// <summary>
        /// Each helper below sends one event to one node's state machine without waiting; the async
        /// methods above post events through PostStateMachineEventAsync instead and wait for them.
        /// </summary>
        public void GameProgress_Active()
        {
            _gameProgress.StateMachine.SendEvent("active");
        }

        public void GameProgress_FullBar()
        {
            _gameProgress.StateMachine.SendEvent("fullBar");
        }

        public void GameProgress_Disabled()
        {
            _gameProgress.StateMachine.SendEvent("disabled");
        }

        public void Bomb2_Hide()
        {
            _bomb2.StateMachine.SendEvent("hide");
        }

        public void Bomb2_Show()
        {
            _bomb2.StateMachine.SendEvent("show");
        }

        public void Bomb2_Shown()
        {
            _bomb2.StateMachine.SendEvent("shown");
        }

        public void Bomb3_Hide()
        {
            _bomb3.StateMachine.SendEvent("hide");
        }

        public void Bomb3_Show()
        {
            _bomb3.StateMachine.SendEvent("show");
        }

        public void Bomb3_Shown()
        {
            _bomb3.StateMachine.SendEvent("shown");
        }

        public void Bomb4_Hide()
        {
            _bomb4.StateMachine.SendEvent("hide");
        }

        public void Bomb4_Show()
        {
            _bomb4.StateMachine.SendEvent("show");
        }

        public void Bomb4_Shown()
        {
            _bomb4.StateMachine.SendEvent("shown");
        }

        public void Bomb7_Hide()
        {
            _bomb7.StateMachine.SendEvent("hide");
        }

        public void Bomb7_Show()
        {
            _bomb7.StateMachine.SendEvent("show");
        }

        public void Bomb7_Shown()
        {
            _bomb7.StateMachine.SendEvent("shown");
        }

        public void Bomb10_Hide()
        {
            _bomb10.StateMachine.SendEvent("hide");
        }

        public void Bomb10_Show()
        {
            _bomb10.StateMachine.SendEvent("show");
        }

        public void Bomb10_Shown()
        {
            _bomb10.StateMachine.SendEvent("shown");
        }

        public void Bomb6_Hide()
        {
            _bomb6.StateMachine.SendEvent("hide");
        }

        public void Bomb6_Show()
        {
            _bomb6.StateMachine.SendEvent("show");
        }

        public void Bomb6_Shown()
        {
            _bomb6.StateMachine.SendEvent("shown");
        }

        public void Bomb8_Hide()
        {
            _bomb8.StateMachine.SendEvent("hide");
        }

        public void Bomb8_Show()
        {
            _bomb8.StateMachine.SendEvent("show");
        }

        public void Bomb8_Shown()
        {
            _bomb8.StateMachine.SendEvent("shown");
        }

        public void Bomb5_Hide()
        {
            _bomb5.StateMachine.SendEvent("hide");
        }

        public void Bomb5_Show()
        {
            _bomb5.StateMachine.SendEvent("show");
        }

        public void Bomb5_Shown()
        {
            _bomb5.StateMachine.SendEvent("shown");
        }

        public void Bomb1_Hide()
        {
            _bomb1.StateMachine.SendEvent("hide");
        }

        public void Bomb1_Show()
        {
            _bomb1.StateMachine.SendEvent("show");
        }

        public void Bomb1_Shown()
        {
            _bomb1.StateMachine.SendEvent("shown");
        }

        public void Bomb11_Hide()
        {
            _bomb11.StateMachine.SendEvent("hide");
        }

        public void Bomb11_Show()
        {
            _bomb11.StateMachine.SendEvent("show");
        }

        public void Bomb11_Shown()
        {
            _bomb11.StateMachine.SendEvent("shown");
        }

        public void Bomb9_Hide()
        {
            _bomb9.StateMachine.SendEvent("hide");
        }

        public void Bomb9_Show()
        {
            _bomb9.StateMachine.SendEvent("show");
        }

        public void Bomb9_Shown()
        {
            _bomb9.StateMachine.SendEvent("shown");
        }

        public void BombCounterAnim_Static()
        {
            _bombCounterAnim.StateMachine.SendEvent("static");
        }

        public void BombCounterAnim_Dynamic()
        {
            _bombCounterAnim.StateMachine.SendEvent("dynamic");
        }

        public void BombCounterAnim_FullAnim()
        {
            _bombCounterAnim.StateMachine.SendEvent("full_anim");
        }

        public void BombCounterAnim_Full()
        {
            _bombCounterAnim.StateMachine.SendEvent("full");
        }

        public void BtnGoToBoard_Up()
        {
            _btnGoToBoard.StateMachine.SendEvent("up");
        }

        public void BtnGoToBoard_Dis()
        {
            _btnGoToBoard.StateMachine.SendEvent("dis");
        }

        public void BtnDoubleBomb_Up()
        {
            _btnDoubleBomb.StateMachine.SendEvent("up");
        }

        public void BtnDoubleBomb_Dis()
        {
            _btnDoubleBomb.StateMachine.SendEvent("dis");
        }

        public void BtnBg_Buy()
        {
            _btnBg.StateMachine.SendEvent("buy");
        }

        public void BtnBg_Extend()
        {
            _btnBg.StateMachine.SendEvent("extend");
        }

        public void DoubleBombTimer_Hide()
        {
            _doubleBombTimer.StateMachine.SendEvent("hide");
        }

        public void DoubleBombTimer_Show()
        {
            _doubleBombTimer.StateMachine.SendEvent("show");
        }

        public void Timer_Days()
        {
            _timer.StateMachine.SendEvent("Days");
        }

        public void Timer_Hours()
        {
            _timer.StateMachine.SendEvent("Hours");
        }

        public void InfoBtn_Up()
        {
            _infoBtn.StateMachine.SendEvent("up");
        }

        public void Tooltip_Hide()
        {
            _tooltip.StateMachine.SendEvent("hide");
        }

        public void Tooltip_Show()
        {
            _tooltip.StateMachine.SendEvent("show");
        }

        public void TooltipContent_Default()
        {
            _tooltipContent.StateMachine.SendEvent("default");
        }

        public void TooltipContent_Disabled()
        {
            _tooltipContent.StateMachine.SendEvent("disabled");
        }

        public void TooltipDoubleBombs_Hide()
        {
            _tooltipDoubleBombs.StateMachine.SendEvent("hide");
        }

        public void TooltipDoubleBombs_Show()
        {
            _tooltipDoubleBombs.StateMachine.SendEvent("show");
        }

        public void ItemCollect_Off()
        {
            _itemCollect.StateMachine.SendEvent("off");
        }

        /// <summary>
        /// Starts the collect animation that ItemCollectAsync waits on; the task completes only
        /// when that animation raises its "bombFlew" event.
        /// </summary>
        public void ItemCollect_On()
        {
            _itemCollect.StateMachine.SendEvent("on");
        }

        public void ItemCollect_MaxOut()
        {
            _itemCollect.StateMachine.SendEvent("max_out");
        }

        public void ProgressSound_Default()
        {
            _progressSound.StateMachine.SendEvent("default");
        }

        public void ProgressSound_On()
        {
            _progressSound.StateMachine.SendEvent("on");
        }

        /// <summary>
        /// Every node field from here down is assigned in InitializeComponents and stays unset
        /// until that method has run.
        /// </summary>
        protected ControlNode _gameProgress;

        protected BitmapTextNode _pickNumber;

        protected ControlNode _tooltip;

        protected ControlNode _tooltipDoubleBombs;

        protected RenderTargetNode _renderTargetIcon;

        protected ControlNode _itemCollect;

        protected ControlNode _progressSound;

        protected ControlNode _bomb2;

        protected ControlNode _bomb3;

        protected ControlNode _bomb4;

        protected ControlNode _bomb7;

        protected ControlNode _bomb10;

        protected ControlNode _bomb6;

        protected ControlNode _bomb8;

        protected ControlNode _bomb5;

        protected ControlNode _bomb1;

        protected ControlNode _bomb11;

        protected ControlNode _bomb9;

        protected ControlNode _bombCounterAnim;

        protected ButtonNode _btnGoToBoard;

        protected ButtonNode _btnDoubleBomb;

        protected ControlNode _doubleBombTimer;

        protected ButtonNode _infoBtn;

        protected ContainerNode _progressTooltipMessage;
        
        /// <summary>
        /// Holds every node with the id "item_big" under the collect node, not just one.
        /// </summary>
        protected IReadOnlyCollection<ColorCorrectionNode> _itemCollectitem_big;

        protected BitmapTextNode _bombCounter;

        protected SpriteNode _logoContainer;

        protected ControlNode _btnBg;

        protected ControlNode _timer;

        protected ControlNode _tooltipContent;

        protected BitmapTextNode _txtDays;

        protected BitmapTextNode _txtHours;

        protected BitmapTextNode _txtMinutes;

        protected BitmapTextNode _txtSeconds;

        protected BitmapTextNode _minBetTxt;

        /// <summary>
        /// Lookups run from parent to child, so each parent node is found before the nodes searched
        /// inside it: the game progress node before the bombs and buttons, and the tooltip before
        /// its message, content and minimum bet label.
        /// </summary>
        protected override void InitializeComponents()
        {
            _gameProgress = _sceneObject.FindById<ControlNode>("gameProgress");
            _pickNumber = _sceneObject.FindById<BitmapTextNode>("pickNumber");
            _tooltip = _sceneObject.FindById<ControlNode>("tooltip");
            _tooltipDoubleBombs = _sceneObject.FindById<ControlNode>("tooltipDoubleBombs");
            _renderTargetIcon = _sceneObject.FindById<RenderTargetNode>("RenderTargetIcon");
            _itemCollect = _sceneObject.FindById<ControlNode>("itemCollect");
            _progressSound = _sceneObject.FindById<ControlNode>("progressSound");
            _bomb2 = _gameProgress.FindById<ControlNode>("bomb2");
            _bomb3 = _gameProgress.FindById<ControlNode>("bomb3");
            _bomb4 = _gameProgress.FindById<ControlNode>("bomb4");
            _bomb7 = _gameProgress.FindById<ControlNode>("bomb7");
            _bomb10 = _gameProgress.FindById<ControlNode>("bomb10");
            _bomb6 = _gameProgress.FindById<ControlNode>("bomb6");
            _bomb8 = _gameProgress.FindById<ControlNode>("bomb8");
            _bomb5 = _gameProgress.FindById<ControlNode>("bomb5");
            _bomb1 = _gameProgress.FindById<ControlNode>("bomb1");
            _bomb11 = _gameProgress.FindById<ControlNode>("bomb11");
            _bomb9 = _gameProgress.FindById<ControlNode>("bomb9");
            _bombCounterAnim = _gameProgress.FindById<ControlNode>("bombCounterAnim");
            _btnGoToBoard = _gameProgress.FindById<ButtonNode>("btnGoToBoard");
            _btnDoubleBomb = _gameProgress.FindById<ButtonNode>("btnDoubleBomb");
            _doubleBombTimer = _gameProgress.FindById<ControlNode>("doubleBombTimer");
            _infoBtn = _gameProgress.FindById<ButtonNode>("infoBtn");
            _progressTooltipMessage = _tooltip.FindById<ContainerNode>("progressTooltipMessage");
            // FindAllById returns every match, unlike the FindById calls around it.
            _itemCollectitem_big = _itemCollect.FindAllById<ColorCorrectionNode>("item_big");
            _bombCounter = _bombCounterAnim.FindById<BitmapTextNode>("bombCounter");
            _logoContainer = _btnGoToBoard.FindById<SpriteNode>("logoContainer");
            _btnBg = _btnDoubleBomb.FindById<ControlNode>("btnBg");
            _timer = _doubleBombTimer.FindById<ControlNode>("timer");
            _tooltipContent = _progressTooltipMessage.FindById<ControlNode>("tooltipContent");
            // The four countdown labels are searched inside the timer node, which is itself found
            // inside the countdown node, so both must be assigned first.
            _txtDays = _timer.FindById<BitmapTextNode>("TxtDays");
            _txtHours = _timer.FindById<BitmapTextNode>("TxtHours");
            _txtMinutes = _timer.FindById<BitmapTextNode>("TxtMinutes");
            _txtSeconds = _timer.FindById<BitmapTextNode>("TxtSeconds");
            _minBetTxt = _tooltipContent.FindById<BitmapTextNode>("minBetTxt");
            base.InitializeComponents();
        }
    }
}
