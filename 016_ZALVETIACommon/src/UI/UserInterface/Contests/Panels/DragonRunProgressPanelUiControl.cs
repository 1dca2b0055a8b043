/*
 * Drives a left-side contest panel that shows a progress bar, a dragon countdown timer, a wheel
 * count and several tooltips, all by sending named events to state machines on scene nodes.
 * InitializeComponents fills the node fields by id, and OnInitialize then wires the button clicks
 * and the scene-event chain. A progress update only stores the target value. The bar moves later,
 * when UpdateProgress starts an intro animation whose scene event starts the item-collect
 * animation, whose own event runs AnimateProgressItemCollectProgressbar. The info tooltip shares
 * one reusable timer plus a touch-anywhere handler. The rotating and dragon-hit tooltips each get
 * a fresh timer on every show.
 */
using System;
using System.Threading.Tasks;
using Evtero;
using Evtero.Actions;
using Evtero.Events.Filters;
using Evtero.Ext;
using Evtero.Fsm;
using Evtero.Input;
using Evtero.Renderers;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Evtero.Utils;
using Slots.Common;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;
using XLog;

namespace ZALVETIA.Common.UI.UserInterface.Contests.Panels
{
    /// <summary>
    /// The attribute binds this control to its scene resource. The ids looked up in
    /// InitializeComponents must exist in that object.
    /// </summary>
    [SceneResource("DragonRun/ProgressionPanel/progressionPanel@.object", SceneAspect.Resource)]
    public class DragonRunProgressPanelUiControl : UiControl, ILeftSideGamePanelUiControl
    {
        /// <summary>
        /// Passed as the duration of the bar animation in AnimateProgressItemCollectProgressbar.
        /// </summary>
        private const int ProgressAnimationDuration = 1000;
        /// <summary>
        /// Auto-hide delay for the info and bet tooltips. It is fixed once, because
        /// _infoTooltipTimer is built a single time in the constructor.
        /// </summary>
        private const int InfoTooltipShowDelayMs = 6000;
        private const int RotatingTooltipShowDelayMs = 6000;
        /// <summary>
        /// Auto-hide delay for the dragon-hit tooltip, shorter than the other two.
        /// </summary>
        private const int DragonHitYouTooltipShowDelayMs = 4000;
        /// <summary>
        /// One instance is reused: each ShowInfoTooltip restarts it and each StopTooltipTimer stops
        /// it and detaches its handler.
        /// </summary>
        private readonly GameTimer _infoTooltipTimer;
        private GameTimer _rotatingTooltipTimer;
        private GameTimer _dragonHitYouTooltipTimer;
        /// <summary>
        /// Target value the bar should reach, not the value it shows; the shown value lives in
        /// _progressBar.Numeric.Value. The full state is detected only when this equals Numeric.Max
        /// exactly.
        /// </summary>
        private float _currentProgress;
        /// <summary>
        /// Selects which tooltip ShowInfoTooltip opens: the bet tooltip when true, the info tooltip
        /// otherwise.
        /// </summary>
        private bool _isDisabledMode;
        /// <summary>
        /// Minimum bet written into the bet tooltip; set only by SetDisabledPanelMode.
        /// </summary>
        private long _minBetValue;
        private static readonly Logger Log = LogManager.Default.GetLogger("DragonRunProgressPanelUiControl");

        /// <summary>
        /// The node fields below are null until InitializeComponents assigns them, so no method
        /// that touches a node may run before that.
        /// </summary>
        protected ControlNode _gameProgress;

        protected ButtonNode _btnGoToBuyMore;

        protected ControlNode _wheelsQuantity;

        protected ControlNode _infoTooltip;

        protected ControlNode _tooltip_bet;

        protected ControlNode _rotatingTooltip;

        protected RenderTargetNode _renderTargetIcon;

        protected ControlNode _itemCollect;

        protected ControlNode _progressUpdatedAnimation;

        protected ControlNode _progressSound;

        protected ProgressBarNode _progressBar;

        protected ControlNode _shimer;

        protected ControlNode _lightning;

        protected ControlNode _dragonTimer;

        protected ControlNode _dragonHitYouTooltip;

        protected ButtonNode _btnGoToBoard;

        protected ButtonNode _btn_info;

        protected SpriteNode _logoContainer;

        protected BitmapTextNode _wheelQuantity;

        protected ButtonNode _blocker3;

        protected SpriteNode _progressTooltipMessage;

        protected ButtonNode _blocker2;

        protected ContainerNode _txtBet;

        protected ButtonNode _blocker5;

        protected ControlNode _text;

        protected ButtonNode _blocker;

        protected ControlNode _progressBarShimer;

        protected ControlNode _progressBarlightning;

        protected RenderStatesNode _timerContent;

        protected ButtonNode _blocker4;

        protected BitmapTextNode _txt;

        protected BitmapTextNode _timerValueHours;

        protected BitmapTextNode _timerValueMinutes;

        protected BitmapTextNode _timerValueSeconds;

        public DragonRunProgressPanelUiControl(ContainerNode rootNode) : base(rootNode)
        {
            _infoTooltipTimer = new GameTimer(InfoTooltipShowDelayMs);
        }

        /// <summary>
        /// Width this panel takes up, taken from its bounding rectangle.
        /// </summary>
        public float Offset => BoundingRect.Width;

        public bool IsDisabledMode => _isDisabledMode;

        public event Action BtnGoToBoardClicked;

        public event Action BtnShowOfferClicked;
        public event Action BtnTutorialClicked;
        /// <summary>
        /// Builds the animation chain: the "progressUpdatedFirstPartOfAnimationAppeared" scene
        /// event starts ProgressItemCollect, and the "starsFilledProgressBar" event fired by the
        /// item-collect node starts the bar animation. Changing either event name in the scene
        /// breaks the chain silently.
        /// </summary>
        protected override void OnInitialize()
        {
            base.OnInitialize();
            _btnGoToBoard.Clicked += GoToBoardEventInvoke;
            _btnGoToBuyMore.Clicked += () => BtnShowOfferClicked?.Invoke();
            _progressUpdatedAnimation.EventFilters.Add(new EventFilterByEventName("progressUpdatedFirstPartOfAnimationAppeared", async () => await ProgressItemCollect()));
            _itemCollect.EventFilters.Add(new EventFilterByEventName("starsFilledProgressBar", async () => await AnimateProgressItemCollectProgressbar()));
            _btn_info.Clicked += ShowInfoTooltip;
        }


        public float ProgressBarMaxValue => _progressBar.Numeric.Max;

        /// <summary>
        /// Jumps the bar straight to the stored target with no animation, so SetProgress must be
        /// called first. A full bar switches the panel to its fullBar state at once.
        /// </summary>
        public void SetInitialProgressBarState()
        {
            _progressBar.Numeric.Value = _currentProgress;
            if (_currentProgress == _progressBar.Numeric.Max)
            {
                GameProgress_FullBar();
            }
        }
        /// <summary>
        /// Animates the shown value from where it is to _currentProgress. For example, 0.3 shown
        /// and 0.5 stored animates 0.3 to 0.5. The shimmer plays during the animation and is hidden
        /// only after any fullBar transition has been awaited.
        /// </summary>
        public async Task AnimateProgressItemCollectProgressbar()
        {
            ProgressBarShimer_Start();
            AbstractAction a = ActionHelpers.GetAnimateProgressBarValueAction(_progressBar, _progressBar.Numeric.Value, _currentProgress, ProgressAnimationDuration);
            await ActionHelpers.StartActionAsync(_progressBar, a);

            if (_currentProgress == _progressBar.Numeric.Max)
            {
                await _gameProgress.PostStateMachineEventAsync("fullBar");
            }
            ProgressBarShimer_Hide();
        }

        private Task ProgressItemCollect()
        {
            // Gives the collect effect the largest possible draw order before it is switched on.
            _itemCollect.DrawOrder = int.MaxValue;
            return _itemCollect.PostStateMachineEventAsync("on");
        }

        private void GoToBoardEventInvoke()
        {
            BtnGoToBoardClicked?.Invoke();
        }

        /// <summary>
        /// Doubles as a reset. It stops the timer, detaches the timer and touch handlers, and hides
        /// whichever of the two tooltips is in the show state, so it is harmless when nothing is
        /// open.
        /// </summary>
        private void OnInfoTooltipTimerElapsed()
        {
            StopTooltipTimer();
            if (_infoTooltip.IsInState(States.Show))
            {
                InfoTooltip_Hide();
            }

            if (_tooltip_bet.IsInState(States.Show))
            {
                TooltipBet_Hide();
            }
        }
        /// <summary>
        /// Only stores the target. Nothing on screen changes until SetInitialProgressBarState or
        /// one of the update methods runs.
        /// </summary>
        public void SetProgress(double progress)
        {
            _currentProgress = (float)progress;
        }

        public void UpdateTimer(TimeSpan timeSpan)
        {
        }

        /// <summary>
        /// "0#" pads to at least two digits, so 5 becomes "05", while 123 stays "123".
        /// </summary>
        private static string TIME_UNIT_FORMAT = "0#";

        /// <summary>
        /// Hours come from Math.Floor(TotalHours), so days fold into the hour field. For 1 day
        /// 2:03:04 the fields read "26", "03", "04".
        /// </summary>
        public void UpdateDragonTimer(TimeSpan timeLeft)
        {
            // At exactly one second or less the timer is hidden instead of showing 00:00:01 or
            // zero.
            if (timeLeft.TotalSeconds > 1)
            {
                _timerValueHours.TextLineRenderer.Text = Math.Floor(timeLeft.TotalHours).ToString(TIME_UNIT_FORMAT);
                _timerValueMinutes.TextLineRenderer.Text = timeLeft.Minutes.ToString(TIME_UNIT_FORMAT);
                _timerValueSeconds.TextLineRenderer.Text = timeLeft.Seconds.ToString(TIME_UNIT_FORMAT);
            }
            else
            {
                HideDragonTimer();
            }
        }

        /// <summary>
        /// Sends disappearTimer only when the node is not already in the hidden state, which avoids
        /// replaying the disappear animation on every later tick.
        /// </summary>
        public void HideDragonTimer()
        {
            if (!_dragonTimer.IsInState(States.Hidden))
            {
                DragonTimer_DisappearTimer();
            }
        }
        public Task ShowDragonTimerAsync()
        {
            return _dragonTimer.PostStateMachineEventAsync(States.AppearTimer);
        }

        /// <summary>
        /// Clears the count text; SetExtraWheelsCount restores it.
        /// </summary>
        public void HideExtraWheelsCount()
        {
            _wheelQuantity.TextLineRenderer.Text = string.Empty;
        }

        /// <summary>
        /// Skips the intro and item-collect stages and runs the bar animation straight away, so the
        /// bar still moves over ProgressAnimationDuration.
        /// </summary>
        public Task UpdateProgressWithoutAnimation(double progress)
        {
            SetProgress(progress);
            return AnimateProgressItemCollectProgressbar();
        }

        /// <summary>
        /// The bar itself moves through the scene-event chain set up in OnInitialize, not through
        /// code here. The log line is written only if, once the post has completed, the target is
        /// still above the value the bar shows.
        /// </summary>
        public async Task UpdateProgress(double progress)
        {
            SetProgress(progress);

            await _progressUpdatedAnimation.PostStateMachineEventAsync("on");
            if (_currentProgress > _progressBar.Numeric.Value)
            {
                Log.Info($"{nameof(UpdateProgress)} : Progress updated to currentValue = {progress}");
            }
        }

        /// <summary>
        /// Sends the active event, which takes the panel out of its fullBar state.
        /// </summary>
        public void DisableFullProgressbarState()
        {
            GameProgress_Active();
        }

        /// <summary>
        /// The opening call to OnInfoTooltipTimerElapsed closes any open tooltip and removes the
        /// previous handlers. That keeps the subscriptions below from stacking on repeated clicks.
        /// After it, any touch on the panel or screen closes the tooltip early.
        /// </summary>
        public void ShowInfoTooltip()
        {
            OnInfoTooltipTimerElapsed();
            if (_isDisabledMode)
            {
                TooltipBet_Show();
                // The bet tooltip text is written after its show event is sent, using the value
                // stored by SetDisabledPanelMode.
                _txt.TextRenderer.Text = _minBetValue.ToCommaSeparatedString();
            }
            else
            {
                InfoTooltip_Show();
            }

            _infoTooltipTimer.Elapsed += OnInfoTooltipTimerElapsed;
            _infoTooltipTimer.Start();
            Game.Platform.TouchPanel.Down += OnTouchAnywhere;
        }

        private void OnTouchAnywhere(Touch touch)
        {
            OnInfoTooltipTimerElapsed();
        }

        /// <summary>
        /// Both the touch handler and the timer handler are removed, so a later touch or tick
        /// cannot close a newly opened tooltip.
        /// </summary>
        private void StopTooltipTimer()
        {
            Game.Platform.TouchPanel.Down -= OnTouchAnywhere;
            if (_infoTooltipTimer != null)
            {
                _infoTooltipTimer.Stop();
                _infoTooltipTimer.Elapsed -= OnInfoTooltipTimerElapsed;
            }
        }

        /// <summary>
        /// Clears disabled mode before ShowInfoTooltip, so the info tooltip opens rather than the
        /// bet tooltip.
        /// </summary>
        public void SetEnabledPanelMode()
        {
            _isDisabledMode = false;
            GameProgress_Active();
            ShowInfoTooltip();
        }

        /// <summary>
        /// Stores the bet for the tooltip and greys the panel, but opens no tooltip; the bet
        /// tooltip appears only when ShowInfoTooltip is next called.
        /// </summary>
        public void SetDisabledPanelMode(long betValue)
        {
            _minBetValue = betValue;
            _isDisabledMode = true;

            GameProgress_Disabled();
        }

        public void InitializeTutorialButton()
        {
            _btn_info.Hidden = false;
        }

        public void SetExtraWheelsCount(int count)
        {
            _wheelQuantity.TextLineRenderer.Text = count.ToString();
        }

        /// <summary>
        /// The three mood methods switch the dragon timer's look through its state machine; its
        /// text is updated separately by UpdateDragonTimer.
        /// </summary>
        public void SetSleepyDragonState()
        {
            DragonTimer_SleepyTimer();
        }

        public void SetAngryDragonState()
        {
            DragonTimer_AngryTimer();
        }

        public void SetFuriousDragonState()
        {
            DragonTimer_FuriousTimer();
        }

        public void ShowRotatingTooltip()
        {
            // A new timer is made on each call. Any earlier timer is stopped and detached first,
            // so it cannot hide a tooltip opened again before it fires.
            if (_rotatingTooltipTimer != null)
            {
                _rotatingTooltipTimer.Stop();
                _rotatingTooltipTimer.Elapsed -= HideRotatingTooltip;
            }
            _rotatingTooltipTimer = new GameTimer(RotatingTooltipShowDelayMs);
            _rotatingTooltipTimer.Elapsed += HideRotatingTooltip;
            RotatingTooltip_Show();
            _rotatingTooltipTimer.Start();
        }

        /// <summary>
        /// The null check covers a call before any timer exists. The handler stops and detaches its
        /// own timer, so one timer hides the tooltip at most once; the field is left pointing at
        /// the stopped timer.
        /// </summary>
        private void HideRotatingTooltip()
        {
            if (_rotatingTooltipTimer == null)
            {
                return;
            }
            _rotatingTooltipTimer.Stop();
            _rotatingTooltipTimer.Elapsed -= HideRotatingTooltip;
            RotatingTooltip_Hide();
        }

        /// <summary>
        /// Same pattern as ShowRotatingTooltip with a shorter delay: any earlier timer is stopped
        /// and detached so it cannot hide a tooltip shown again.
        /// </summary>
        public void ShowDragonHitYouTooltip()
        {
            if (_dragonHitYouTooltipTimer != null)
            {
                _dragonHitYouTooltipTimer.Stop();
                _dragonHitYouTooltipTimer.Elapsed -= HideDragonHitYouTooltip;
            }
            _dragonHitYouTooltipTimer = new GameTimer(DragonHitYouTooltipShowDelayMs);
            _dragonHitYouTooltipTimer.Elapsed += HideDragonHitYouTooltip;
            DragonHitYouTooltip_Show();
            _dragonHitYouTooltipTimer.Start();
        }

        private void HideDragonHitYouTooltip()
        {
            if (_dragonHitYouTooltipTimer == null)
            {
                return;
            }
            _dragonHitYouTooltipTimer.Stop();
            _dragonHitYouTooltipTimer.Elapsed -= HideDragonHitYouTooltip;
            DragonHitYouTooltip_Hide();
        }

        /// <summary>
        /// Each wrapper from here to ProgressSound_On sends one States name synchronously through
        /// StateMachine.SendEvent, unlike the awaited PostStateMachineEventAsync calls above.
        /// </summary>
        public void GameProgress_Active()
		{
			_gameProgress.StateMachine.SendEvent(States.Active);
		}

		public void GameProgress_FullBar()
		{
			_gameProgress.StateMachine.SendEvent(States.FullBar);
		}

		public void GameProgress_Disabled()
		{
			_gameProgress.StateMachine.SendEvent(States.Disabled);
		}

		public void ProgressBarShimer_Hide()
		{
			_progressBarShimer.StateMachine.SendEvent(States.Hide);
		}

		public void ProgressBarShimer_Start()
		{
			_progressBarShimer.StateMachine.SendEvent(States.Start);
		}

		public void ProgressBarlightning_Hide()
		{
			_progressBarlightning.StateMachine.SendEvent(States.Hide);
		}

		public void ProgressBarlightning_Start()
		{
			_progressBarlightning.StateMachine.SendEvent(States.Start);
		}

		public void Lightning_Hide()
		{
			_lightning.StateMachine.SendEvent(States.Hide);
		}

		public void Lightning_Start()
		{
			_lightning.StateMachine.SendEvent(States.Start);
		}

		public void DragonTimer_Hidden()
		{
			_dragonTimer.StateMachine.SendEvent(States.Hidden);
		}

		public void DragonTimer_AppearTimer()
		{
			_dragonTimer.StateMachine.SendEvent(States.AppearTimer);
		}

		public void DragonTimer_SleepyTimer()
		{
			_dragonTimer.StateMachine.SendEvent(States.SleepyTimer);
		}

		public void DragonTimer_AngryTimer()
		{
			_dragonTimer.StateMachine.SendEvent(States.AngryTimer);
		}

		public void DragonTimer_FuriousTimer()
		{
			_dragonTimer.StateMachine.SendEvent(States.FuriousTimer);
		}

		public void DragonTimer_DisappearTimer()
		{
			_dragonTimer.StateMachine.SendEvent(States.DisappearTimer);
		}

		public void DragonHitYouTooltip_Default()
		{
			_dragonHitYouTooltip.StateMachine.SendEvent(States.Default);
		}

		public void DragonHitYouTooltip_Hide()
		{
			_dragonHitYouTooltip.StateMachine.SendEvent(States.Hide);
		}

		public void DragonHitYouTooltip_Show()
		{
			_dragonHitYouTooltip.StateMachine.SendEvent(States.Show);
		}

		public void Blocker4_Up()
		{
			_blocker4.StateMachine.SendEvent(States.Up);
		}

		public void Blocker4_Dis()
		{
			_blocker4.StateMachine.SendEvent(States.Dis);
		}

		public void BtnGoToBoard_Up()
		{
			_btnGoToBoard.StateMachine.SendEvent(States.Up);
		}

		public void BtnGoToBoard_Dis()
		{
			_btnGoToBoard.StateMachine.SendEvent(States.Dis);
		}

		public void BtnInfo_Up()
		{
			_btn_info.StateMachine.SendEvent(States.Up);
		}

		public void BtnGoToBuyMore_Up()
		{
			_btnGoToBuyMore.StateMachine.SendEvent(States.Up);
		}

		public void InfoTooltip_Default()
		{
			_infoTooltip.StateMachine.SendEvent(States.Default);
		}

		public void InfoTooltip_Hide()
		{
			_infoTooltip.StateMachine.SendEvent(States.Hide);
		}

		public void InfoTooltip_Show()
		{
			_infoTooltip.StateMachine.SendEvent(States.Show);
		}

		public void Blocker3_Up()
		{
			_blocker3.StateMachine.SendEvent(States.Up);
		}

		public void Blocker3_Dis()
		{
			_blocker3.StateMachine.SendEvent(States.Dis);
		}

		public void TooltipBet_Default()
		{
			_tooltip_bet.StateMachine.SendEvent(States.Default);
		}

		public void TooltipBet_Hide()
		{
			_tooltip_bet.StateMachine.SendEvent(States.Hide);
		}

		public void TooltipBet_Show()
		{
			_tooltip_bet.StateMachine.SendEvent(States.Show);
		}

		public void Blocker2_Up()
		{
			_blocker2.StateMachine.SendEvent(States.Up);
		}

		public void Blocker2_Dis()
		{
			_blocker2.StateMachine.SendEvent(States.Dis);
		}

		public void RotatingTooltip_Default()
		{
			_rotatingTooltip.StateMachine.SendEvent(States.Default);
		}

		public void RotatingTooltip_Hide()
		{
			_rotatingTooltip.StateMachine.SendEvent(States.Hide);
		}

		public void RotatingTooltip_Show()
		{
			_rotatingTooltip.StateMachine.SendEvent(States.Show);
		}

		public void Blocker5_Up()
		{
			_blocker5.StateMachine.SendEvent(States.Up);
		}

		public void Blocker5_Dis()
		{
			_blocker5.StateMachine.SendEvent(States.Dis);
		}

		public void Text_Txt1()
		{
			_text.StateMachine.SendEvent(States.Txt1);
		}

		public void Text_Txt2()
		{
			_text.StateMachine.SendEvent(States.Txt2);
		}

		public void Blocker_Up()
		{
			_blocker.StateMachine.SendEvent(States.Up);
		}

		public void Blocker_Dis()
		{
			_blocker.StateMachine.SendEvent(States.Dis);
		}

		public void ItemCollect_Off()
		{
			_itemCollect.StateMachine.SendEvent(States.Off);
		}

		public void ItemCollect_On()
		{
			_itemCollect.StateMachine.SendEvent(States.On);
		}

		public void ProgressUpdatedAnimation_Off()
		{
			_progressUpdatedAnimation.StateMachine.SendEvent(States.Off);
		}

		public void ProgressUpdatedAnimation_On()
		{
			_progressUpdatedAnimation.StateMachine.SendEvent(States.On);
		}

		public void ProgressSound_Default()
		{
			_progressSound.StateMachine.SendEvent(States.Default);
		}

		public void ProgressSound_On()
		{
			_progressSound.StateMachine.SendEvent(States.On);
		}

		/// <summary>
		/// Order matters, because most lookups search inside a node found earlier in this method,
		/// for example _txt inside _txtBet inside _tooltip_bet. Moving a line above its parent's
		/// lookup uses a null parent. The base implementation runs last, after every field is set.
		/// </summary>
		protected override void InitializeComponents()
		{
			_gameProgress = _sceneObject.FindById<ControlNode>("gameProgress");
			_btnGoToBuyMore = _sceneObject.FindById<ButtonNode>("btnGoToBuyMore");
			_wheelsQuantity = _sceneObject.FindById<ControlNode>("WheelsQuantity");
			_infoTooltip = _sceneObject.FindById<ControlNode>("infoTooltip");
			_tooltip_bet = _sceneObject.FindById<ControlNode>("tooltip_bet");
			_rotatingTooltip = _sceneObject.FindById<ControlNode>("rotatingTooltip");
			_renderTargetIcon = _sceneObject.FindById<RenderTargetNode>("RenderTargetIcon");
			_itemCollect = _sceneObject.FindById<ControlNode>("itemCollect");
			_progressUpdatedAnimation = _sceneObject.FindById<ControlNode>("progressUpdatedAnimation");
			_progressSound = _sceneObject.FindById<ControlNode>("progressSound");

			// These ids are searched only within the game-progress node, not the whole scene
			// object.
			_progressBar = _gameProgress.FindById<ProgressBarNode>("ProgressBar");
			_shimer = _gameProgress.FindById<ControlNode>("Shimer");
			_lightning = _gameProgress.FindById<ControlNode>("lightning");
			_dragonTimer = _gameProgress.FindById<ControlNode>("dragonTimer");
			_dragonHitYouTooltip = _gameProgress.FindById<ControlNode>("dragonHitYouTooltip");
			_btnGoToBoard = _gameProgress.FindById<ButtonNode>("btnGoToBoard");
			_btn_info = _gameProgress.FindById<ButtonNode>("btn_info");

			_logoContainer = _btnGoToBuyMore.FindById<SpriteNode>("logoContainer");

			_wheelQuantity = _wheelsQuantity.FindById<BitmapTextNode>("wheelQuantity");

			_blocker3 = _infoTooltip.FindById<ButtonNode>("Blocker3");
			_progressTooltipMessage = _infoTooltip.FindById<SpriteNode>("progressTooltipMessage");

			_blocker2 = _tooltip_bet.FindById<ButtonNode>("Blocker2");
			_txtBet = _tooltip_bet.FindById<ContainerNode>("txtBet");

			_blocker5 = _rotatingTooltip.FindById<ButtonNode>("Blocker5");
			_text = _rotatingTooltip.FindById<ControlNode>("text");
			_blocker = _rotatingTooltip.FindById<ButtonNode>("Blocker");

			// The ids "Shimer" and "lightning" are also looked up under _gameProgress. Searching
			// inside _progressBar gives the separate nodes that ProgressBarShimer_* and
			// ProgressBarlightning_* drive.
			_progressBarShimer = _progressBar.FindById<ControlNode>("Shimer");
			_progressBarlightning = _progressBar.FindById<ControlNode>("lightning");

			_timerContent = _dragonTimer.FindById<RenderStatesNode>("timerContent");

			_blocker4 = _dragonHitYouTooltip.FindById<ButtonNode>("Blocker4");

			_txt = _txtBet.FindById<BitmapTextNode>("txt");

			_timerValueHours = _timerContent.FindById<BitmapTextNode>("timerValueHours");
			_timerValueMinutes = _timerContent.FindById<BitmapTextNode>("timerValueMinutes");
			_timerValueSeconds = _timerContent.FindById<BitmapTextNode>("timerValueSeconds");

			base.InitializeComponents();
		}

	    /// <summary>
	    /// Event and state names shared with the scene's state machines, used both by SendEvent and
	    /// by IsInState. The literals "fullBar" and "on" used earlier equal FullBar and On here, so
	    /// a rename must change both places.
	    /// </summary>
	    public static class States
		{
			public const string Active = "active";

			public const string FullBar = "fullBar";

			public const string Disabled = "disabled";

			public const string Hide = "hide";

			public const string Start = "start";

			public const string Hidden = "hidden";

			public const string AppearTimer = "appearTimer";

			public const string SleepyTimer = "sleepyTimer";

			public const string AngryTimer = "angryTimer";

			public const string FuriousTimer = "furiousTimer";

			public const string DisappearTimer = "disappearTimer";

			public const string Default = "default";

			public const string Show = "show";

			public const string Up = "up";

			public const string Dis = "dis";

			public const string Txt1 = "txt1";

			public const string Txt2 = "txt2";

			public const string Off = "off";

			public const string On = "on";
		}
	}
}
