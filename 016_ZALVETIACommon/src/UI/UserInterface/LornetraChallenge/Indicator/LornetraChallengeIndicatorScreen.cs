/*
 * Drives a scene-based indicator for the LornetraFeaturedGame challenge group.
 * InitializeComponents resolves named nodes from the loaded scene into fields, and the overridden
 * properties hand those nodes to the base class. Visual changes are made by sending named events
 * to the state machines on those nodes. Mission data from ChallengeInfo and ChallengeMission feeds
 * the progress bar and the toaster texts, and live progress arrives as
 * UpdateIndicatorProgressEvent messages filtered by group and rule id. The view-board button
 * disables itself when clicked and publishes an open-board event; the next toaster re-enables it.
 */
using Evtero.Components;
using System;
using System.Linq;
using Evtero.Ext;
using Evtero.Scene.V3.Widgets;
using System.Collections.Generic;
using Slots.Common.Scene.Resources;
using ZALVETIA.Common.Model.Challenges;
using ZALVETIA.Common.UserInterface.Challenges;
using ZALVETIA.Common.UI.UserInterface.Challenges;
using Slots.Common.CoinsFormating;

namespace ZALVETIA.Common.UI.UserInterface.LornetraChallenge.Indicator
{
    using System.Threading;
    using System.Threading.Tasks;
    using Evtero.Fsm;
    using Evtero.Scene.V3;
    using Evtero.Scene.V3.Layout;
    using Slots.Common;
    using Slots.Common.API.Model.Challenges;

    /// <summary>
    /// Binds the class to a scene object file, so every id looked up in InitializeComponents must
    /// exist in that scene.
    /// </summary>
    [DynamicSceneResourceAttribute("{LornetraBoardGame}/Indicator/sceneIndicators.object", SceneAspect.Mobile43)]
    public class LornetraChallengeIndicatorScreen : ChallengeIndicatorScreenBase
    {
		/// <summary>
		/// These are the event names sent to the node state machines, and each value must match an
		/// event defined in the scene. Active, Completed, NotAvailable, Default and Up are shared
		/// by several nodes. HideAsync, SwipeIndicatorInternalAsync and ShowToasterAsync post the
		/// same names as string literals.
		/// </summary>
		public static class States
		{
			public const string Init = "init";
			public const string Show = "show";
			public const string Pulse = "pulse";
			public const string Toaster = "toaster";
			public const string Hide = "hide";
			public const string Tooltip = "tooltip";
			public const string SlideHide = "slide_hide";
			public const string SlideShow = "slide_show";
			public const string Progress = "progress";
			public const string Regular = "regular";
			public const string Pressed = "pressed";
			public const string Active = "active";
			public const string Completed = "completed";
			public const string NotAvailable = "not_available";
			public const string Default = "default";
			public const string Play = "play";
			public const string OneItem = "oneItem";
			public const string OtherItems = "otherItems";
			public const string One = "one";
			public const string Two = "two";
			public const string Three = "three";
			public const string Four = "four";
			public const string Five = "five";
			public const string MissionComplete = "missionComplete";
			public const string ChallengeAvailable = "challengeAvailable";
			public const string Up = "up";
			public const string Dis = "dis";
		}

		/// <summary>
		/// The property initializer creates one factory per screen instance and keeps it for the
		/// screen's lifetime.
		/// </summary>
		public override IChallengesCoinsFormatStrategyFactory CoinsFormatStrategyFactory { get; } = new ChallengesCoinsFormatStrategyFactory();
		public override ChallengesGroup ChallengesGroup => ChallengesGroup.LornetraFeaturedGame;

		#region SceneObjects
		/// <summary>
		/// Every scene field is assigned only in InitializeComponents, in the parent-before-child
		/// order of the scene hierarchy.
		/// </summary>
		protected WidgetNode _indicatorStates;
		protected ContainerNode _badges;
		protected ControlNode _indicatorMc;
		protected ControlNode _changeVideo;
		protected ContainerNode _chestIndicator;
		protected ControlNode _toaster;
		protected ButtonNode _indicatorButton;
		protected WidgetNode _indicator;
		protected ControlNode _fullIndicator;
		protected ControlNode _specialItemStates;
		protected ControlNode _content;
		protected ProgressBarNode _progressBadge;
		protected ControlNode _islandGetawayState;
		protected ProgressBarNode _progressBadgeChangeAnim;
		protected ControlNode _stateChange;
		protected LinearLayoutGroupNode _itemsPlaceholder;
		protected ControlNode _stars;
		protected ProgressBarNode _missionProgress;
		protected BitmapTextNode _textMissionTitle;
		protected ContainerNode _placeholderIcon;
		protected ButtonNode _viewBoardBtn;
		protected BitmapTextNode _textChallengeAvailableLine1;
		protected BitmapTextNode _textChallengeAvailableLine0;
		protected ControlNode _indicatorBg;
		protected ControlNode _indicatorChangeBg;
		protected BitmapTextNode _missionProgressAmountTxt;
		#endregion

		public LornetraChallengeIndicatorScreen(ContainerNode node) : base(node)
		{ }

		#region Property
		public override WidgetNode Indicator => _indicator;

		protected override ProgressBarNode ProgressBar => _progressBadge;

		protected override BitmapTextNode TextMissionCompete => _textMissionTitle;

        protected override ContainerNode IconHolder => _placeholderIcon;

        /// <summary>
        /// Coins and TextMissionCompete both return the same title node, so whichever one the base
        /// class writes last wins.
        /// </summary>
        protected override BitmapTextNode Coins => _textMissionTitle;

        protected override ControlNode IndicatorStates => _indicatorStates;

		/// <summary>
		/// The base class always receives null for the change-animation bar from this screen.
		/// </summary>
		protected override ProgressBarNode ProgressBadgeChangeAnim => null;

		protected override ButtonNode IndicatorShowButton => _indicatorButton;

		protected override LinearLayoutGroupNode SpecialItemsHolder => _itemsPlaceholder;

		protected override Action SpecialItemSingleState => SpecialItemStates_OneItem;

		protected override Action SpecialItemMultiState => SpecialItemStates_OtherItems;

		/// <summary>
		/// A new dictionary is built on every read. It maps a rarity level from 0 to 5 to the
		/// matching stars state, so a level outside that range has no entry.
		/// </summary>
		protected override Dictionary<int, Action> SpecialItemRarityStates => new Dictionary<int, Action>()
		{
			{0, Stars_Default},
			{1, Stars_One},
			{2, Stars_Two},
			{3, Stars_Three},
			{4, Stars_Four},
			{5, Stars_Five},
		};
        #endregion

        #region Event
        /// <summary>
        /// The click handler is attached after base initialization and only once, because
        /// OnInitialize is where it is subscribed.
        /// </summary>
        protected override void OnInitialize()
		{
            base.OnInitialize();

            _viewBoardBtn.Clicked += OpenBoard;
		}

        /// <summary>
        /// The show event is sent synchronously before the base show logic runs. The base call is
        /// not awaited because the method returns void.
        /// </summary>
        public override void ShowAsync(CancellationToken cancellationToken)
        {
            IndicatorStates_Show();
            base.ShowAsync(cancellationToken);
        }

		/// <summary>
		/// Sends the tooltip event and reports true unconditionally.
		/// </summary>
		public override bool ShowTooltip()
		{
			IndicatorStates_Tooltip();

			return true;
		}

		/// <summary>
		/// Hiding only posts the hide event to the root state node and returns that task; the base
		/// implementation is not called.
		/// </summary>
		public override Task HideAsync(CancellationToken cancellationToken)
		{
			return _indicatorStates.PostStateMachineEventAsync("hide", cancellationToken);
		}
		#endregion

		#region Swipe Indicator
		/// <summary>
		/// A hide value of true posts slide_hide and false posts slide_show.
		/// </summary>
		protected override Task SwipeIndicatorInternalAsync(bool hide, CancellationToken cancellationToken)
        {
            return _indicatorStates.PostStateMachineEventAsync(hide ? "slide_hide" : "slide_show",  cancellationToken);
        }
        #endregion

        public override async Task ShowMissionCompletedToasterAsync(ChallengeInfo challengeInfo, ChallengeMission challengeMission, int completedMissions, CancellationToken cancellationToken)
        {
            // A mission whose Value is zero or negative produces no toaster at all.
            if (!(challengeMission.Value > 0))
            {
                return;
            }

            // For a toaster from a challenge of another type, the visuals are first set up for the
            // incoming challenge. For example, with current type A and incoming type B, the calls
            // are InitState(B), then the toaster, then InitState(A).
            if (_challengeInfo.Type != challengeInfo.Type)
            {
                InitState(challengeInfo);
            }

            // The progress bar is updated before the toaster is shown, so the badge already shows
            // the new value while the toaster plays.
            UpdateProgress((float)challengeMission.Progress);
            InitToasterInfo(challengeMission);
            await ShowToasterInternalAsync(cancellationToken);

            // Restores the visuals for the current challenge once the toaster has finished.
            if (_challengeInfo.Type != challengeInfo.Type)
            {
                InitState(_challengeInfo);
            }
        }

        public override void UpdateIndicatorProgress(UpdateIndicatorProgressEvent message)
        {
            // Messages for other challenge groups are ignored.
            if (message.ChallengesGroup != ChallengesGroup)
            {
                return;
            }

            // Only the first mission with a matching RuleId is updated, and an unknown rule id
            // leaves the indicator unchanged.
            var updatedMission = _challengeInfo.Mission.FirstOrDefault(m => m.RuleId == message.RuleId);
            if (updatedMission == null)
            {
                return;
            }
            // The mission object held in _challengeInfo is changed in place, so later InitState
            // calls read the new progress.
            updatedMission.UpdateProgress(message.ProgressValue);
            UpdateProgress((float)updatedMission.Progress);
        }

        #region Indicator Elements
        protected override void IndicatorPressedOnState()
        {
            IndicatorMc_Pressed();
        }

        protected override void IndicatorPressedOffState()
        {
            IndicatorMc_Regular();
        }

        protected override void UpdateIndicatorProgress(ChallengeMission missionInfo)
        {
            UpdateProgress((float)missionInfo.Progress);
        }

        protected override void SetToasterData(ChallengeMission missionInfo)
        {
            // The title is shown in upper case, using the default culture of ToUpper.
            _textMissionTitle.TextRenderer.Text = missionInfo.Name.ToUpper();
            // A non-positive Value is replaced by 1 only for the text. For example, Progress 3
            // with Value 0 gives GetProgressText(3, 1), while the bar below still gets 0 as its
            // max.
            var total = missionInfo.Value > 0 ? missionInfo.Value : 1;
            _missionProgressAmountTxt.TextRenderer.Text = ChallengesHelper.GetProgressText(missionInfo.Progress, total);
            _missionProgress.Numeric.SetValues(0, (float)missionInfo.Progress, (float)missionInfo.Value);



            // An achieved mission shows the view-board button in its disabled state; otherwise it
            // shows the up state.
            if (missionInfo.Achieved)
            {
                ViewBoardBtn_Dis();
            }
            else
            {
                ViewBoardBtn_Up();
            }
        }

        protected override void InitState(ChallengeInfo challengeInfo)
        {
            // The chest badge is set only when the reward exists and carries chest info, because
            // the null-conditional covers a missing reward.
            if (challengeInfo.Reward?.ChestInfo != null)
            {
                SetChestIndicatorBadge(challengeInfo);
            }

            // A completed challenge fills the bar to its current Max, shows the completed state,
            // and skips the mission data.
            if (challengeInfo.IsCompleted)
            {
                ProgressBar.Numeric.Value = ProgressBar.Numeric.Max;
                IslandGetawayState_Completed();
                return;
            }

            IslandGetawayState_Active();
            // Only the first mission defines the bar, and an empty mission list leaves the bar as
            // it was.
            var missionInfo = challengeInfo.Mission.FirstOrDefault();
            if (missionInfo == null)
            {
                return;
            }
            // Max is assigned before Value, so the value is applied against the new range. For
            // example, Value 10 and Progress 4 give a bar at 4 of 10.
            ProgressBar.Numeric.Max = (float)missionInfo.Value;
            ProgressBar.Numeric.Value = (float)missionInfo.Progress;
        }

        protected override async Task ShowToasterAsync(CancellationToken cancellationToken)
        {
            // Re-enables the view-board button that OpenBoard disabled, so the toaster's button
            // can be used again.
            _viewBoardBtn.Disabled = false;
            await _indicatorStates.PostStateMachineEventAsync("toaster", cancellationToken);
			// The screen may have been disposed or uninitialized while the toaster event was
			// awaited, so the pulse is posted only when the node is still alive.
			if (!(_indicatorStates.IsDisposed || !_indicatorStates.IsInitialized))
			{
				await _indicatorStates.PostStateMachineEventAsync("pulse", cancellationToken);
			}
        }

        /// <summary>
        /// The challenge type is ignored, and any switch plays the same change video.
        /// </summary>
        protected override void SwitchState(ChallengeType challengeType)
        {
            ChangeVideo_Play();
        }
        #endregion

        private void OpenBoard()
        {
            // The button stays disabled after a click, which blocks repeated open requests until
            // ShowToasterAsync enables it again.
            _viewBoardBtn.Disabled = true;
            _eventAggregator.SendMessage(new OpenInfinityChallengeFeatureEvent()
            {
                OpenActiveBoard = true,
            });
        }

		protected override void Dispose(bool disposing)
        {
            // The root state machine is stopped only on explicit disposal. The null-conditional
            // covers a screen whose components were never resolved.
            if (disposing)
            {
                _indicatorStates?.StateMachine.Stop();           
            }

            base.Dispose(disposing);
        }

        #region State of indicatorStates
		/// <summary>
		/// These helpers send events synchronously through StateMachine.SendEvent, unlike the
		/// awaited PostStateMachineEventAsync calls above.
		/// </summary>
		public void IndicatorStates_Init()
		{
			_indicatorStates.StateMachine.SendEvent(States.Init);
		}

		public void IndicatorStates_Show()
		{
			_indicatorStates.StateMachine.SendEvent(States.Show);
		}

		public void IndicatorStates_Pulse()
		{
			_indicatorStates.StateMachine.SendEvent(States.Pulse);
		}

		public void IndicatorStates_Toaster()
		{
			_indicatorStates.StateMachine.SendEvent(States.Toaster);
		}

		public void IndicatorStates_Hide()
		{
			_indicatorStates.StateMachine.SendEvent(States.Hide);
		}

		public void IndicatorStates_Tooltip()
		{
			_indicatorStates.StateMachine.SendEvent(States.Tooltip);
		}

		public void IndicatorStates_SlideHide()
		{
			_indicatorStates.StateMachine.SendEvent(States.SlideHide);
		}

		public void IndicatorStates_SlideShow()
		{
			_indicatorStates.StateMachine.SendEvent(States.SlideShow);
		}

		public void IndicatorStates_Progress()
		{
			_indicatorStates.StateMachine.SendEvent(States.Progress);
		}
		#endregion

		#region State of indicatorMc
		/// <summary>
		/// IndicatorPressedOnState and IndicatorPressedOffState switch between these two states.
		/// </summary>
		public void IndicatorMc_Regular()
		{
			_indicatorMc.StateMachine.SendEvent(States.Regular);
		}

		public void IndicatorMc_Pressed()
		{
			_indicatorMc.StateMachine.SendEvent(States.Pressed);
		}
		#endregion

		#region State of islandGetawayState
		/// <summary>
		/// InitState switches between the active and completed states.
		/// </summary>
		public void IslandGetawayState_Active()
		{
			_islandGetawayState.StateMachine.SendEvent(States.Active);
		}

		public void IslandGetawayState_Completed()
		{
			_islandGetawayState.StateMachine.SendEvent(States.Completed);
		}

		public void IslandGetawayState_NotAvailable()
		{
			_islandGetawayState.StateMachine.SendEvent(States.NotAvailable);
		}
		#endregion

		#region State of changeVideo
		/// <summary>
		/// SwitchState uses the play event.
		/// </summary>
		public void ChangeVideo_Default()
		{
			_changeVideo.StateMachine.SendEvent(States.Default);
		}

		public void ChangeVideo_Play()
		{
			_changeVideo.StateMachine.SendEvent(States.Play);
		}
		#endregion

		#region State of stateChange
		public void StateChange_Active()
		{
			_stateChange.StateMachine.SendEvent(States.Active);
		}

		public void StateChange_Completed()
		{
			_stateChange.StateMachine.SendEvent(States.Completed);
		}

		public void StateChange_NotAvailable()
		{
			_stateChange.StateMachine.SendEvent(States.NotAvailable);
		}
		#endregion

		#region State of specialItemStates
		/// <summary>
		/// These are exposed to the base class as the single-item and multi-item special item
		/// actions.
		/// </summary>
		public void SpecialItemStates_OneItem()
		{
			_specialItemStates.StateMachine.SendEvent(States.OneItem);
		}

		public void SpecialItemStates_OtherItems()
		{
			_specialItemStates.StateMachine.SendEvent(States.OtherItems);
		}
		#endregion

		#region State of stars
		/// <summary>
		/// These are reached through the SpecialItemRarityStates map by rarity level.
		/// </summary>
		public void Stars_Default()
		{
			_stars.StateMachine.SendEvent(States.Default);
		}

		public void Stars_One()
		{
			_stars.StateMachine.SendEvent(States.One);
		}

		public void Stars_Two()
		{
			_stars.StateMachine.SendEvent(States.Two);
		}

		public void Stars_Three()
		{
			_stars.StateMachine.SendEvent(States.Three);
		}

		public void Stars_Four()
		{
			_stars.StateMachine.SendEvent(States.Four);
		}

		public void Stars_Five()
		{
			_stars.StateMachine.SendEvent(States.Five);
		}
		#endregion

		#region State of content
		public void Content_MissionComplete()
		{
			_content.StateMachine.SendEvent(States.MissionComplete);
		}

		public void Content_ChallengeAvailable()
		{
			_content.StateMachine.SendEvent(States.ChallengeAvailable);
		}
		#endregion

		#region State of viewBoardBtn
		/// <summary>
		/// SetToasterData picks between these from the mission's Achieved flag.
		/// </summary>
		public void ViewBoardBtn_Up()
		{
			_viewBoardBtn.StateMachine.SendEvent(States.Up);
		}

		public void ViewBoardBtn_Dis()
		{
			_viewBoardBtn.StateMachine.SendEvent(States.Dis);
		}
		#endregion

		#region State of indicatorButton
		public void IndicatorButton_Up()
		{
			_indicatorButton.StateMachine.SendEvent(States.Up);
		}
		#endregion

		/// <summary>
		/// Each lookup searches inside a parent found on an earlier line, so the order must follow
		/// the scene tree, and a renamed id breaks every node below it. The base initialization
		/// runs last, so the overridden properties already return resolved nodes when it runs.
		/// </summary>
		protected override void InitializeComponents()
		{
			_indicatorStates = _sceneObject.FindById<WidgetNode>("indicatorStates");
			_badges = _indicatorStates.FindById<ContainerNode>("Badges");
			_indicatorMc = _badges.FindById<ControlNode>("IndicatorMc");
			_changeVideo = _badges.FindById<ControlNode>("changeVideo");
			_chestIndicator = _badges.FindById<ContainerNode>("chestIndicator");
			_toaster = _badges.FindById<ControlNode>("Toaster");
			_indicatorButton = _badges.FindById<ButtonNode>("IndicatorButton");
			_indicator = _indicatorMc.FindById<WidgetNode>("Indicator");
			_fullIndicator = _changeVideo.FindById<ControlNode>("fullIndicator");
			_specialItemStates = _chestIndicator.FindById<ControlNode>("specialItemStates");
			_content = _toaster.FindById<ControlNode>("Content");
			_progressBadge = _indicator.FindById<ProgressBarNode>("ProgressBadge");
			_islandGetawayState = _indicator.FindById<ControlNode>("IslandGetawayState");
			_progressBadgeChangeAnim = _fullIndicator.FindById<ProgressBarNode>("ProgressBadgeChangeAnim");
			_stateChange = _fullIndicator.FindById<ControlNode>("stateChange");
			_itemsPlaceholder = _specialItemStates.FindById<LinearLayoutGroupNode>("itemsPlaceholder");
			_stars = _specialItemStates.FindById<ControlNode>("stars");
			_missionProgress = _content.FindById<ProgressBarNode>("missionProgress");
			_textMissionTitle = _content.FindById<BitmapTextNode>("TextMissionTitle");
			_placeholderIcon = _content.FindById<ContainerNode>("PlaceholderIcon");
			_viewBoardBtn = _content.FindById<ButtonNode>("viewBoardBtn");
			_textChallengeAvailableLine1 = _content.FindById<BitmapTextNode>("TextChallengeAvailableLine1");
			_textChallengeAvailableLine0 = _content.FindById<BitmapTextNode>("TextChallengeAvailableLine0");
			_indicatorBg = _progressBadge.FindById<ControlNode>("IndicatorBg");
			_indicatorChangeBg = _progressBadgeChangeAnim.FindById<ControlNode>("IndicatorChangeBg");
			_missionProgressAmountTxt = _missionProgress.FindById<BitmapTextNode>("missionProgressAmountTxt");

			base.InitializeComponents();
		}
	}


}
