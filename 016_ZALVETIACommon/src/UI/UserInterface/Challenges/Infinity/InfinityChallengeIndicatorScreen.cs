using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Slots.Common.CoinsFormating;
using ZALVETIA.Common.UserInterface.Challenges;
using Evtero.Components;
using Evtero.Ext;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Layout;
using Evtero.Scene.V3.Widgets;
using Slots.Common.API.Model.Challenges;
using Slots.Common.Scene.Resources;
using static ZALVETIA.Common.UserInterface.Challenges.ChallengesHelper;

namespace ZALVETIA.Common.UI.UserInterface.Challenges.Infinity
{
    [SceneResource("FourElementsInfinity/Indicator/sceneIndicators.object", SceneAspect.Portrait)]
    public class InfinityChallengeIndicatorScreen : ChallengeIndicatorScreenBase
    {
        public override Slots.Common.CoinsFormating.IChallengesCoinsFormatStrategyFactory CoinsFormatStrategyFactory { get; } = new Slots.Common.CoinsFormating.ChallengesCoinsFormatStrategyFactory();
        public override ChallengesGroup ChallengesGroup => ChallengesGroup.FourElementsInfinityFeaturedGame;

        public InfinityChallengeIndicatorScreen([NotNull] ContainerNode node) : base(node) { }

        public override WidgetNode Indicator => _indicator;
        protected override ProgressBarNode ProgressBar => _progressBadge;
        protected override BitmapTextNode TextMissionCompete => _textMissionTitle;
        protected override ContainerNode IconHolder => _placeholderIcon;
        protected override BitmapTextNode Coins => _textMissionTitle;
        protected override ControlNode IndicatorStates => _indicatorStates;
        protected override ProgressBarNode ProgressBadgeChangeAnim => null;
        protected override ButtonNode IndicatorShowButton => _indicatorButton;
        protected override LinearLayoutGroupNode SpecialItemsHolder => _itemsPlaceholder;

        protected override Action SpecialItemSingleState => SpecialItemStates_OneItem;
        protected override Action SpecialItemMultiState => SpecialItemStates_OtherItems;

        protected override System.Collections.Generic.Dictionary<int, Action> SpecialItemRarityStates => new System.Collections.Generic.Dictionary<int, Action>
        {
            { 0, Stars_Default },
            { 1, Stars_One },
            { 2, Stars_Two },
            { 3, Stars_Three },
            { 4, Stars_Four },
            { 5, Stars_Five },
        };

        protected override void OnInitialize()
        {
            base.OnInitialize();
            _viewBoardBtn.Clicked += OpenBoard;
        }

        public override void ShowAsync(CancellationToken cancellationToken)
        {
            IndicatorStates_Show();
            base.ShowAsync(cancellationToken);
        }

        public override bool ShowTooltip()
        {
            IndicatorStates_Tooltip();
            return true;
        }

        public override Task HideAsync(CancellationToken cancellationToken) => _indicatorStates.PostStateMachineEventAsync(States.Hide, cancellationToken);
        protected override Task SwipeIndicatorInternalAsync(bool hide, CancellationToken cancellationToken) => _indicatorStates.PostStateMachineEventAsync(hide ? States.SlideHide : States.SlideShow, cancellationToken);

        public override async Task ShowMissionCompletedToasterAsync([NotNull] ZALVETIA.Common.Model.Challenges.ChallengeInfo challengeInfo, ZALVETIA.Common.Model.Challenges.ChallengeMission challengeMission, int completedMissions, CancellationToken cancellationToken)
        {
            if (!(challengeMission.Value > 0d))
                return;

            if (_challengeInfo.Type != challengeInfo.Type)
                InitState(challengeInfo);

            UpdateProgress((float)challengeMission.Progress);
            InitToasterInfo(challengeMission);
            await ShowToasterInternalAsync(cancellationToken);

            if (_challengeInfo.Type != challengeInfo.Type)
                InitState(_challengeInfo);
        }

        public override void UpdateIndicatorProgress([NotNull] UpdateIndicatorProgressEvent message)
        {
            if (message.ChallengesGroup != ChallengesGroup)
                return;

            var mission = _challengeInfo.Mission.FirstOrDefault(m => m.RuleId == message.RuleId);
            if (mission == null)
                return;

            mission.UpdateProgress(message.ProgressValue);
            UpdateProgress((float)mission.Progress);
        }

        protected override void IndicatorPressedOnState() => IndicatorMc_Pressed();
        protected override void IndicatorPressedOffState() => IndicatorMc_Regular();
        protected override void UpdateIndicatorProgress(ZALVETIA.Common.Model.Challenges.ChallengeMission missionInfo) => UpdateProgress((float)missionInfo.Progress);

        protected override void SetToasterData(ZALVETIA.Common.Model.Challenges.ChallengeMission missionInfo)
        {
            _textMissionTitle.TextRenderer.Text = missionInfo.Name.ToUpper();

            var val = missionInfo.Value > 0 ? missionInfo.Value : 1;
            _missionProgressAmountTxt.TextRenderer.Text = GetProgressText(missionInfo.Progress, val);
            _missionProgress.Numeric.Max = (float)missionInfo.Value;
            _missionProgress.Numeric.Value = (float)missionInfo.Progress;

            if (missionInfo.Achieved)
                ViewBoardBtn_Dis();
            else
                ViewBoardBtn_Up();
        }

        protected override void InitState([NotNull] ZALVETIA.Common.Model.Challenges.ChallengeInfo challengeInfo)
        {
            DisplayChestIndication(challengeInfo);
            if (challengeInfo.IsCompleted)
            {
                ProgressBar.Numeric.Value = ProgressBar.Numeric.Max;
                SpringChallengeState_Completed();
            }
            else
            {
                SpringChallengeState_Active();
                var missionInfo = challengeInfo.Mission.FirstOrDefault();
                if (missionInfo == null)
                    return;

                ProgressBar.Numeric.Max = (float)missionInfo.Value;
                ProgressBar.Numeric.Value = (float)missionInfo.Progress;
            }
        }

        protected override async Task ShowToasterAsync(CancellationToken cancellationToken)
        {
            _viewBoardBtn.Disabled = false;
            await _indicatorStates.PostStateMachineEventAsync(States.Toaster, cancellationToken);
            if (!_indicatorStates.IsDisposed && _indicatorStates.IsInitialized)
                await _indicatorStates.PostStateMachineEventAsync(States.Pulse, cancellationToken);
        }

        protected override void SwitchState(ChallengeType challengeType) => ChangeVideo_Play();

        private void OpenBoard()
        {
            _viewBoardBtn.Disabled = true;
            _eventAggregator.SendMessage(new OpenInfinityChallengeFeatureEvent { OpenActiveBoard = true });
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _indicatorStates?.StateMachine.Stop();
            
            base.Dispose(disposing);
        }

        #region Autogenerated

        // Please do not edit this region manually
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

        protected Evtero.Scene.V3.Widgets.WidgetNode _indicatorStates;
        public void IndicatorStates_Init() => _indicatorStates.StateMachine.SendEvent(States.Init);
        public void IndicatorStates_Show() => _indicatorStates.StateMachine.SendEvent(States.Show);
        public void IndicatorStates_Pulse() => _indicatorStates.StateMachine.SendEvent(States.Pulse);
        public void IndicatorStates_Toaster() => _indicatorStates.StateMachine.SendEvent(States.Toaster);
        public void IndicatorStates_Hide() => _indicatorStates.StateMachine.SendEvent(States.Hide);
        public void IndicatorStates_Tooltip() => _indicatorStates.StateMachine.SendEvent(States.Tooltip);
        public void IndicatorStates_SlideHide() => _indicatorStates.StateMachine.SendEvent(States.SlideHide);
        public void IndicatorStates_SlideShow() => _indicatorStates.StateMachine.SendEvent(States.SlideShow);
        public void IndicatorStates_Progress() => _indicatorStates.StateMachine.SendEvent(States.Progress);
        protected Evtero.Scene.V3.ContainerNode _badges;
        protected Evtero.Scene.V3.ControlNode _indicatorMc;
        public void IndicatorMc_Regular() => _indicatorMc.StateMachine.SendEvent(States.Regular);
        public void IndicatorMc_Pressed() => _indicatorMc.StateMachine.SendEvent(States.Pressed);
        protected Evtero.Scene.V3.ControlNode _changeVideo;
        protected Evtero.Scene.V3.ContainerNode _chestIndicator;
        protected Evtero.Scene.V3.ControlNode _toaster;
        protected Evtero.Scene.V3.Widgets.ButtonNode _indicatorButton;
        protected Evtero.Scene.V3.Widgets.WidgetNode _indicator;
        protected Evtero.Scene.V3.ControlNode _fullIndicator;
        protected Evtero.Scene.V3.ControlNode _specialItemStates;
        protected Evtero.Scene.V3.ControlNode _content;
        protected Evtero.Scene.V3.Widgets.ProgressBarNode _progressBadge;
        protected Evtero.Scene.V3.ControlNode _springChallengeState;
        public void SpringChallengeState_Active() => _springChallengeState.StateMachine.SendEvent(States.Active);
        public void SpringChallengeState_Completed() => _springChallengeState.StateMachine.SendEvent(States.Completed);
        public void SpringChallengeState_NotAvailable() => _springChallengeState.StateMachine.SendEvent(States.NotAvailable);
        protected Evtero.Scene.V3.Widgets.ProgressBarNode _progressBadgeChangeAnim;
        protected Evtero.Scene.V3.ControlNode _stateChange;
        protected Evtero.Scene.V3.Layout.LinearLayoutGroupNode _itemsPlaceholder;
        protected Evtero.Scene.V3.ControlNode _stars;
        protected Evtero.Scene.V3.Widgets.ProgressBarNode _missionProgress;
        protected Evtero.Scene.V3.BitmapTextNode _textMissionTitle;
        protected Evtero.Scene.V3.ContainerNode _placeholderIcon;
        protected Evtero.Scene.V3.Widgets.ButtonNode _viewBoardBtn;
        protected Evtero.Scene.V3.Widgets.ButtonNode _buttonView;
        protected Evtero.Scene.V3.BitmapTextNode _textChallengeAvailableLine1;
        protected Evtero.Scene.V3.BitmapTextNode _textChallengeAvailableLine0;
        protected Evtero.Scene.V3.ControlNode _indicatorBg;
        protected Evtero.Scene.V3.ControlNode _indicatorChangeBg;
        protected Evtero.Scene.V3.BitmapTextNode _missionProgressAmountTxt;
        public void ChangeVideo_Default() => _changeVideo.StateMachine.SendEvent(States.Default);
        public void ChangeVideo_Play() => _changeVideo.StateMachine.SendEvent(States.Play);
        public void StateChange_Active() => _stateChange.StateMachine.SendEvent(States.Active);
        public void StateChange_Completed() => _stateChange.StateMachine.SendEvent(States.Completed);
        public void StateChange_NotAvailable() => _stateChange.StateMachine.SendEvent(States.NotAvailable);
        public void SpecialItemStates_OneItem() => _specialItemStates.StateMachine.SendEvent(States.OneItem);
        public void SpecialItemStates_OtherItems() => _specialItemStates.StateMachine.SendEvent(States.OtherItems);
        public void Stars_Default() => _stars.StateMachine.SendEvent(States.Default);
        public void Stars_One() => _stars.StateMachine.SendEvent(States.One);
        public void Stars_Two() => _stars.StateMachine.SendEvent(States.Two);
        public void Stars_Three() => _stars.StateMachine.SendEvent(States.Three);
        public void Stars_Four() => _stars.StateMachine.SendEvent(States.Four);
        public void Stars_Five() => _stars.StateMachine.SendEvent(States.Five);
        public void Content_MissionComplete() => _content.StateMachine.SendEvent(States.MissionComplete);
        public void Content_ChallengeAvailable() => _content.StateMachine.SendEvent(States.ChallengeAvailable);
        public void ViewBoardBtn_Up() => _viewBoardBtn.StateMachine.SendEvent(States.Up);
        public void ViewBoardBtn_Dis() => _viewBoardBtn.StateMachine.SendEvent(States.Dis);
        public void ButtonView_Up() => _buttonView.StateMachine.SendEvent(States.Up);
        public void IndicatorButton_Up() => _indicatorButton.StateMachine.SendEvent(States.Up);
        protected override void InitializeComponents()
        {
            _indicatorStates = _sceneObject.FindById<Evtero.Scene.V3.Widgets.WidgetNode>("indicatorStates");
            _badges = _indicatorStates.FindById<Evtero.Scene.V3.ContainerNode>("Badges");
            _indicatorMc = _badges.FindById<Evtero.Scene.V3.ControlNode>("IndicatorMc");
            _changeVideo = _badges.FindById<Evtero.Scene.V3.ControlNode>("changeVideo");
            _chestIndicator = _badges.FindById<Evtero.Scene.V3.ContainerNode>("chestIndicator");
            _toaster = _badges.FindById<Evtero.Scene.V3.ControlNode>("Toaster");
            _indicatorButton = _badges.FindById<Evtero.Scene.V3.Widgets.ButtonNode>("IndicatorButton");
            _indicator = _indicatorMc.FindById<Evtero.Scene.V3.Widgets.WidgetNode>("Indicator");
            _fullIndicator = _changeVideo.FindById<Evtero.Scene.V3.ControlNode>("fullIndicator");
            _specialItemStates = _chestIndicator.FindById<Evtero.Scene.V3.ControlNode>("specialItemStates");
            _content = _toaster.FindById<Evtero.Scene.V3.ControlNode>("Content");
            _progressBadge = _indicator.FindById<Evtero.Scene.V3.Widgets.ProgressBarNode>("ProgressBadge");
            _springChallengeState = _indicator.FindById<Evtero.Scene.V3.ControlNode>("SpringChallengeState");
            _progressBadgeChangeAnim = _fullIndicator.FindById<Evtero.Scene.V3.Widgets.ProgressBarNode>("ProgressBadgeChangeAnim");
            _stateChange = _fullIndicator.FindById<Evtero.Scene.V3.ControlNode>("stateChange");
            _itemsPlaceholder = _specialItemStates.FindById<Evtero.Scene.V3.Layout.LinearLayoutGroupNode>("itemsPlaceholder");
            _stars = _specialItemStates.FindById<Evtero.Scene.V3.ControlNode>("stars");
            _missionProgress = _content.FindById<Evtero.Scene.V3.Widgets.ProgressBarNode>("missionProgress");
            _textMissionTitle = _content.FindById<Evtero.Scene.V3.BitmapTextNode>("TextMissionTitle");
            _placeholderIcon = _content.FindById<Evtero.Scene.V3.ContainerNode>("PlaceholderIcon");
            _viewBoardBtn = _content.FindById<Evtero.Scene.V3.Widgets.ButtonNode>("viewBoardBtn");
            _buttonView = _content.FindById<Evtero.Scene.V3.Widgets.ButtonNode>("ButtonView");
            _textChallengeAvailableLine1 = _content.FindById<Evtero.Scene.V3.BitmapTextNode>("TextChallengeAvailableLine1");
            _textChallengeAvailableLine0 = _content.FindById<Evtero.Scene.V3.BitmapTextNode>("TextChallengeAvailableLine0");
            _indicatorBg = _progressBadge.FindById<Evtero.Scene.V3.ControlNode>("IndicatorBg");
            _indicatorChangeBg = _progressBadgeChangeAnim.FindById<Evtero.Scene.V3.ControlNode>("IndicatorChangeBg");
            _missionProgressAmountTxt = _missionProgress.FindById<Evtero.Scene.V3.BitmapTextNode>("missionProgressAmountTxt");
            base.InitializeComponents();
        }

        #endregion Autogenerated
    }
}
