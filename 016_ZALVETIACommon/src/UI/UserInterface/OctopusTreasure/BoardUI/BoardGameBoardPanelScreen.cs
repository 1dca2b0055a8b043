/*
 * Runs the board panel of the board game screen. It finds named nodes in the loaded scene and
 * stores them in fields, turns button clicks into the panel's events, and drives the look of each
 * part by sending string events from States to that node's state machine. InitializeComponents
 * must bind the fields before anything else touches them. OnInitialize wires the roll and tutorial
 * buttons, and InitializeAsync sets the skip count, the prize animation, the main countdown, the
 * skip button and the tooltip. Reward controls are added into two layout groups, and a separate
 * promo countdown can be restarted at any time through UpdateMultiplierPromoTimer.
 */
using ZALVETIA.Common.UI.UserInterface.BenefitIcons.SpecialItems;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.BoardUI;
using ZALVETIA.Common.UI.UserInterface.LornetraChallenge.BoardUI.InfoTooltip;
using ZALVETIA.Common.UI.UserInterface.LornetraChallenge.Base;
using Evtero.Components;
using Evtero.Fsm;
using Evtero.Ext;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Layout;
using Evtero.Scene.V3.Widgets;
using Slots.Common.API.Model.InfinityChallenge;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;
using Slots.Common.Timer;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ZALVETIA.Common.UI.UserInterface.OctopusTreasure.BoardUI
{
    /// <summary>
    /// Ties the screen to the scene object at this resource path with the 8K size aspect; every id
    /// looked up in InitializeComponents must exist in that scene.
    /// </summary>
    [DynamicSceneResource("{OctopusTreasure}/BoardCommon/scene.object", SceneAspect.Size8K)]
    public class BoardGameBoardPanelScreen : BoardGamePanelScreenBase
    {
        #region fields
        /// <summary>
        /// Root node of the panel; every other field is found beneath it, directly or through
        /// another field.
        /// </summary>
        protected ControlNode _thirstForRiches;
        protected LinearLayoutGroupNode _bgHolder;
        protected ControlNode _roll_btn_anim;
        protected ControlNode _disabledSpinTooltip;
        protected LinearLayoutGroupNode _right;
        protected LinearLayoutGroupNode _left;
        protected LinearLayoutGroupNode _pb;
        protected BoundsLayoutElementNode _contentScale;
        protected ContainerNode _roll_btn_show_anim;
        protected ButtonNode _closeBtn;
        protected ButtonNode _skipMissionButton;
        protected ButtonNode _tutorialButton;
        protected ControlNode _timer_holy_water;
        protected ControlNode _prizePanel;
        protected ControlNode _progress;
        protected ControlNode _boardHolder;
        protected ButtonNode _rollButton;
        protected ControlNode _skipPriceRibbon;
        protected ControlNode _commonSkipNotification;
        /// <summary>
        /// These three hour, minute and second texts belong to the promo timer under
        /// _timer_holy_water and are written only by UpdatePromotionTimer.
        /// </summary>
        protected BitmapTextNode _timerValueSeconds;
        protected BitmapTextNode _timerValueMinutes;
        protected BitmapTextNode _timerValueHours;
        protected ControlNode _timer;
        protected ContainerNode _boardsTimerRewardTitle;
        protected LinearLayoutGroupNode _boardReward;
        protected LinearLayoutGroupNode _grandPrize;
        protected ControlNode _tooltip;
        protected BitmapTextNode _skipCardPriceTxt;
        protected BitmapTextNode _commonSkipNotificationTxt;
        protected ContainerNode _skipParticlesStartHolder;
        /// <summary>
        /// The timertimer texts share their ids with the promo timer texts but are found under the
        /// prize panel's _timer, so the parent node tells the two sets apart.
        /// </summary>
        protected BitmapTextNode _timertimerValueSeconds;
        protected BitmapTextNode _timertimerValueMinutes;
        protected BitmapTextNode _timertimerValueHours;
        protected BitmapTextNode _timerValueDays;
        protected BitmapTextNode _boardNumber;
        protected BitmapTextNode _boardTotalCount;
        #endregion fields
        #region static class States

        /// <summary>
        /// Event names sent to node state machines; each string must match an event defined in the
        /// scene, and each node uses only some of them.
        /// </summary>
        public static class States
        {
            #region fields
            public const string Default = "default";
            public const string Show = "show";
            public const string Up = "up";
            public const string Dis = "dis";
            public const string Off = "off";
            public const string On = "on";
            public const string Regular = "regular";
            public const string Sale = "sale";
            public const string Increase = "increase";
            public const string ShowTimer = "show_timer";
            public const string Init = "init";
            public const string Anim = "anim";
            public const string Loop = "loop";
            public const string Hide = "hide";
            #endregion fields
        }
        #endregion static class States
        #region events
        public override event Action RollButtonClicked;
        public override event Action TutorialButtonClicked;
        public override event Action BuySkipCardClicked;
        #endregion events
        #region properties
        public override ControlNode BoardHolder { get { return _boardHolder; } }
        /// <summary>
        /// Emptiness is judged by the child count of the layout group, so it turns false as soon as
        /// AttachBoardReward adds any control.
        /// </summary>
        public bool IsBoardRewardsEmpty { get { return _boardReward.Children.Count == 0; } }
        public bool IsGrandRewardsEmpty { get { return _grandPrize.Children.Count == 0; } }
        #endregion properties
        #region constructors
        public BoardGameBoardPanelScreen(
            ContainerNode node,
            CountdownWrapper countdownWrapper,
            IBoardGameInfoTooltipControler gameInfoTooltipController
        )
            : base(node, countdownWrapper, gameInfoTooltipController)
        {
        }
        #endregion constructors
        #region methods
        #region public
        /// <summary>
        /// Adds a reward control to the board reward row; AttachGrandReward does the same for the
        /// grand prize row.
        /// </summary>
        public void AttachBoardReward(AbstractNode rewardUiControl)
        {
            AttachUiControl(_boardReward, rewardUiControl);
        }

        public void AttachGrandReward(AbstractNode rewardUiControl)
        {
            AttachUiControl(_grandPrize, rewardUiControl);
        }

        /// <summary>
        /// Does all its work synchronously and returns an already completed task.
        /// </summary>
        public override Task InitializeAsync(InfinityChallengeBoardPanelScreenParams initParams)
        {
            // A missing SkipCardsInfo shows "0"; a CardCount of 3 shows "3".
            var skipCardCount = initParams.SkipCardsInfo?.CardCount.ToString() ?? "0";
            SetSkipNotificationText(skipCardCount);

            StartRewardSwitchingAnimationIfNeeded(initParams.IsLastBoard);
            StartTimer(initParams.RemainingTime);

            // Every call adds another handler, so calling this twice would raise
            // BuySkipCardClicked twice for one click.
            _skipMissionButton.Clicked += () => BuySkipCardClicked?.Invoke();
            // Hands the controller the root node, the tooltip node and the show and hide wrappers,
            // so the controller decides when the tooltip opens and closes.
            GameInfoTooltipController.Initialize(_thirstForRiches, _tooltip, Tooltip_Show, Tooltip_Hide);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Disposes every badge control it is given and builds nothing; an empty list does nothing.
        /// </summary>
        public override Task InitializeRewardAsync(ZALVETIA.Common.Model.Challenges.Infinity.InfinityReward infinityReward, List<AlbumSpecialItemBadgeUiControl> itemBadgeUiControls, bool isGrandReward = false)
        {
            foreach (var item in itemBadgeUiControls)
            {
                item.Dispose();
            }

            return Task.CompletedTask;
        }
        #endregion
        #region protected 

        protected override void OnInitialize()
        {
            base.OnInitialize();

            // The null-conditional invoke makes a click with no subscribers do nothing.
            _tutorialButton.Clicked += () => TutorialButtonClicked?.Invoke();
            _rollButton.Clicked += () => RollButtonClicked?.Invoke();

        }

        /// <summary>
        /// Plays the increase animation on the notification first and then writes the new count
        /// into its text.
        /// </summary>
        public override void UpdateSkipMissionCardsCount(int cardsCount)
        {
            CommonSkipNotification_Increase();
            SetSkipNotificationText(cardsCount.ToString());
        }

        /// <summary>
        /// True moves the disabled spin tooltip to its on state, and false moves it to off.
        /// </summary>
        public override void LockedSpinTooltipEnabled(bool enabled)
        {
            if (enabled)
            {
                DisabledSpinTooltip_On();
            }
            else
            {
                DisabledSpinTooltip_Off();
            }
        }

        /// <summary>
        /// True means a mission is still open, so the roll button goes to its disabled state;
        /// otherwise it goes to up. In both cases the show animation then plays.
        /// </summary>
        public override void ShowRollButton(bool hasNotCompletedMission)
        {
            if (!hasNotCompletedMission)
            {
                RollButton_Up();
            }
            else
            {
                RollButton_Dis();
            }

            RollBtnAnim_Show();
        }


        /// <summary>
        /// Only resets the animation node to default and leaves the button's up or disabled state
        /// as it is.
        /// </summary>
        public override void HideRollButton()
        {
            RollBtnAnim_Default();
        }

        /// <summary>
        /// Always stops the running promo countdown first, so at most one countdown writes to the
        /// promo texts. endTime is compared with DateTime.UtcNow, so it must be given in UTC.
        /// </summary>
        public override void UpdateMultiplierPromoTimer(DateTime endTime, double multiplier)
        {
            StopPromotionTimer();

            if (endTime > DateTime.UtcNow)
            {
                TimerHolyWater_ShowTimer();
                // A new countdown is built on each call, driven by the game's frame pulse;
                // UpdatePromotionTimer and TimerHolyWater_Default are passed to it as callbacks.
                PromoCountdownWrapper = new CountdownWrapper(Game.FramePulse);
                PromoCountdownWrapper.Initialize(UpdatePromotionTimer, endTime, TimerHolyWater_Default);
            }
            else
            {
                // An end time already past, or equal to now, hides the promo timer without
                // starting a countdown.
                TimerHolyWater_Default();
            }
        }

        /// <summary>
        /// Hours come from TotalHours, so they do not wrap at a day. For example, 1 day 3 h 5 min 9
        /// s shows "27", "05", "09", and 100 hours shows "100".
        /// </summary>
        private void UpdatePromotionTimer(TimeSpan time)
        {
            _timerValueHours.TextRenderer.Text = String.Format("{0:00}", (int)time.TotalHours);
            _timerValueMinutes.TextRenderer.Text = String.Format("{0:mm}", time);
            _timerValueSeconds.TextRenderer.Text = String.Format("{0:ss}", time);
        }

        /// <summary>
        /// Left empty, so requests to show or hide the skip tooltip change nothing here.
        /// </summary>
        public override void ShowSkipTooltip(bool show)
        {
        }

        /// <summary>
        /// Each of the three BuySkipCard state methods only moves the price ribbon to its matching
        /// state.
        /// </summary>
        public override void BuySkipCardRegularState()
        {
            SkipPriceRibbon_Regular();
        }

        public override void BuySkipCardDefaultState()
        {
            SkipPriceRibbon_Default();
        }

        public override void BuySkipCardSaleState()
        {
            SkipPriceRibbon_Sale();
        }

        /// <summary>
        /// The price text is formatted by the ToCommaSeparatedStringWithFractional extension; the
        /// ribbon's state is set separately.
        /// </summary>
        public override void UpdateBuySkipCardPrice(double price)
        {
            _skipCardPriceTxt.TextRenderer.Text = price.ToCommaSeparatedStringWithFractional();
        }

        /// <summary>
        /// Covers the close, tutorial and skip buttons; the roll button is not touched here and is
        /// controlled through ShowRollButton and HideRollButton.
        /// </summary>
        public override void DisableAllButtons()
        {
            _closeBtn.Disabled = true;
            _tutorialButton.Disabled = true;
            _skipMissionButton.Disabled = true;
        }

        public override void EnableAllButtons()
        {
            _closeBtn.Disabled = false;
            _tutorialButton.Disabled = false;
            _skipMissionButton.Disabled = false;
        }

        public override void SetCurrentBoardNumber(int number)
        {
            _boardNumber.TextRenderer.Text = number.ToString();
        }

        public override void SetTotalBoardsCount(int boardsCount)
        {
            _boardTotalCount.TextRenderer.Text = boardsCount.ToString();
        }

        /// <summary>
        /// Expects at least four entries, in the order days, hours, minutes, seconds; a shorter
        /// list makes the indexer throw. These texts are written through TextLineRenderer, whereas
        /// the other texts use TextRenderer.
        /// </summary>
        protected override void SetTimeText(IList<string> timeTexts)
        {
            _timerValueDays.TextLineRenderer.Text = timeTexts[0];
            _timertimerValueHours.TextLineRenderer.Text = timeTexts[1];
            _timertimerValueMinutes.TextLineRenderer.Text = timeTexts[2];
            _timertimerValueSeconds.TextLineRenderer.Text = timeTexts[3];
        }

        private void SetSkipNotificationText(string text)
        {
            _commonSkipNotificationTxt.TextRenderer.Text = text;
        }

        /// <summary>
        /// On the last board the prize panel gets no event and stays in its current state. The
        /// event is posted with PostStateMachineEvent rather than sent with SendEvent the way the
        /// wrappers below do it.
        /// </summary>
        private void StartRewardSwitchingAnimationIfNeeded(bool isLastBoard)
        {
            if (!isLastBoard)
            {
                _prizePanel.PostStateMachineEvent(States.Anim);
            }
        }

        /// <summary>
        /// TextLayoutElementUiControl is checked first, so such controls go through the overload
        /// for that type. Other layout element controls are also added as layout children, and any
        /// other node is attached with plain AddChild.
        /// </summary>
        private void AttachUiControl(LinearLayoutGroupNode dest, AbstractNode benefit)
        {
            if (benefit is TextLayoutElementUiControl txt)
            {
                dest.AddLayoutElementAsChild(txt);
            }
            else if (benefit is LayoutElementUiControl)
            {
                dest.AddLayoutElementAsChild(benefit as LayoutElementUiControl);
            }
            else
            {
                dest.AddChild(benefit);
            }
        }

        #endregion protected
        #endregion methods
        #region wrappers
        /// <summary>
        /// Each wrapper sends one States event to the state machine of a single node and does
        /// nothing else.
        /// </summary>
        public void RollBtnAnim_Default()
        {
            _roll_btn_anim.StateMachine.SendEvent(States.Default);
        }

        public void RollBtnAnim_Show()
        {
            _roll_btn_anim.StateMachine.SendEvent(States.Show);
        }

        public void RollButton_Up()
        {
            _rollButton.StateMachine.SendEvent(States.Up);
        }

        public void RollButton_Dis()
        {
            _rollButton.StateMachine.SendEvent(States.Dis);
        }

        public void DisabledSpinTooltip_Off()
        {
            _disabledSpinTooltip.StateMachine.SendEvent(States.Off);
        }

        public void DisabledSpinTooltip_On()
        {
            _disabledSpinTooltip.StateMachine.SendEvent(States.On);
        }

        public void CloseBtn_Up()
        {
            _closeBtn.StateMachine.SendEvent(States.Up);
        }

        public void SkipMissionButton_Up()
        {
            _skipMissionButton.StateMachine.SendEvent(States.Up);
        }

        public void SkipMissionButton_Dis()
        {
            _skipMissionButton.StateMachine.SendEvent(States.Dis);
        }

        public void SkipPriceRibbon_Default()
        {
            _skipPriceRibbon.StateMachine.SendEvent(States.Default);
        }

        public void SkipPriceRibbon_Regular()
        {
            _skipPriceRibbon.StateMachine.SendEvent(States.Regular);
        }

        public void SkipPriceRibbon_Sale()
        {
            _skipPriceRibbon.StateMachine.SendEvent(States.Sale);
        }

        public void CommonSkipNotification_Default()
        {
            _commonSkipNotification.StateMachine.SendEvent(States.Default);
        }

        public void CommonSkipNotification_Increase()
        {
            _commonSkipNotification.StateMachine.SendEvent(States.Increase);
        }

        public void TutorialButton_Up()
        {
            _tutorialButton.StateMachine.SendEvent(States.Up);
        }

        public void TimerHolyWater_Default()
        {
            _timer_holy_water.StateMachine.SendEvent(States.Default);
        }

        public void TimerHolyWater_ShowTimer()
        {
            _timer_holy_water.StateMachine.SendEvent(States.ShowTimer);
        }

        /// <summary>
        /// PrizePanel_Anim sends the same Anim event that StartRewardSwitchingAnimationIfNeeded
        /// posts.
        /// </summary>
        public void PrizePanel_Init()
        {
            _prizePanel.StateMachine.SendEvent(States.Init);
        }

        public void PrizePanel_Anim()
        {
            _prizePanel.StateMachine.SendEvent(States.Anim);
        }

        public void PrizePanel_Loop()
        {
            _prizePanel.StateMachine.SendEvent(States.Loop);
        }

        public void Tooltip_Show()
        {
            _tooltip.StateMachine.SendEvent(States.Show);
        }

        public void Tooltip_Hide()
        {
            _tooltip.StateMachine.SendEvent(States.Hide);
        }
        #endregion wrappers
        #region components 
        /// <summary>
        /// Each lookup searches under a node found on an earlier line, so the lines must keep an
        /// order where every parent is found before its children, or the lookup would run on a null
        /// parent.
        /// </summary>
        protected override void InitializeComponents() 
        {
            _thirstForRiches = _sceneObject.FindById<ControlNode>("thirstForRiches");
            _bgHolder = _thirstForRiches.FindById<LinearLayoutGroupNode>("bgHolder");
            _roll_btn_anim = _thirstForRiches.FindById<ControlNode>("roll_btn_anim");
            _disabledSpinTooltip = _thirstForRiches.FindById<ControlNode>("disabledSpinTooltip");
            _right = _thirstForRiches.FindById<LinearLayoutGroupNode>("right");
            _left = _thirstForRiches.FindById<LinearLayoutGroupNode>("left");
            _pb = _thirstForRiches.FindById<LinearLayoutGroupNode>("pb");
            _contentScale = _bgHolder.FindById<BoundsLayoutElementNode>("contentScale");
            _roll_btn_show_anim = _roll_btn_anim.FindById<ContainerNode>("roll_btn_show_anim");
            _closeBtn = _right.FindById<ButtonNode>("CloseBtn");
            _skipMissionButton = _right.FindById<ButtonNode>("skipMissionButton");
            _tutorialButton = _right.FindById<ButtonNode>("tutorialButton");
            _timer_holy_water = _right.FindById<ControlNode>("timer_holy_water");
            _prizePanel = _left.FindById<ControlNode>("prizePanel");
            _progress = _pb.FindById<ControlNode>("progress");
            _boardHolder = _contentScale.FindById<ControlNode>("boardHolder");
            _rollButton = _roll_btn_show_anim.FindById<ButtonNode>("rollButton");
            _skipPriceRibbon = _skipMissionButton.FindById<ControlNode>("skipPriceRibbon");
            _commonSkipNotification = _skipMissionButton.FindById<ControlNode>("commonSkipNotification");
            _timerValueSeconds = _timer_holy_water.FindById<BitmapTextNode>("timerValueSeconds");
            _timerValueMinutes = _timer_holy_water.FindById<BitmapTextNode>("timerValueMinutes");
            _timerValueHours = _timer_holy_water.FindById<BitmapTextNode>("timerValueHours");
            _timer = _prizePanel.FindById<ControlNode>("timer");
            _boardsTimerRewardTitle = _prizePanel.FindById<ContainerNode>("boardsTimerRewardTitle");
            _boardReward = _prizePanel.FindById<LinearLayoutGroupNode>("boardReward");
            _grandPrize = _prizePanel.FindById<LinearLayoutGroupNode>("grandPrize");
            _tooltip = _progress.FindById<ControlNode>("tooltip");
            _skipCardPriceTxt = _skipPriceRibbon.FindById<BitmapTextNode>("skipCardPriceTxt");
            _commonSkipNotificationTxt = _commonSkipNotification.FindById<BitmapTextNode>("commonSkipNotificationTxt");
            _skipParticlesStartHolder = _commonSkipNotification.FindById<ContainerNode>("skipParticlesStartHolder");
            // The same ids as the promo timer texts, but searched under _timer so they bind to the
            // prize panel's countdown.
            _timertimerValueSeconds = _timer.FindById<BitmapTextNode>("timerValueSeconds");
            _timertimerValueMinutes = _timer.FindById<BitmapTextNode>("timerValueMinutes");
            _timertimerValueHours = _timer.FindById<BitmapTextNode>("timerValueHours");
            _timerValueDays = _timer.FindById<BitmapTextNode>("timerValueDays");
            _boardNumber = _boardsTimerRewardTitle.FindById<BitmapTextNode>("boardNumber");
            _boardTotalCount = _boardsTimerRewardTitle.FindById<BitmapTextNode>("boardTotalCount");

            // Runs after every field is bound, so base code that runs from here can use the nodes.
            base.InitializeComponents();
        }
        #endregion components
    }
}
