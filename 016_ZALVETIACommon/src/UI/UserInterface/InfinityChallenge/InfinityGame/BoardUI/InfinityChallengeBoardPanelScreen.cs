/*
 * Drives a board screen of the infinity challenge that is backed by a scene resource, mapping the
 * base class's abstract hooks onto named state-machine events and text fields of nodes in that
 * scene. InitializeComponents resolves every node by id, walking down from parents to children,
 * and every other member relies on those fields. OnInitialize and InitializeAsync turn clicks on
 * the map, spin, stop and skip buttons into the public events. InitializeAsync also sets the board
 * title, the prize panel animation and the round ribbon. InitializeRewardAsync fills either the
 * grand or the board reward slot with coins, a chest icon and badge controls.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ZALVETIA.Common.Model.Challenges.Infinity;
using ZALVETIA.Common.UserInterface.Popups.Buy.Coins;
using ZALVETIA.Common.UI.UserInterface.BenefitIcons.Factory;
using ZALVETIA.Common.UI.UserInterface.BenefitIcons.SpecialItems;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Layout;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Scene.Resources;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.BoardUI;
using Evtero.Ext;
using Evtero.Utils;
using Evtero.Fsm;

namespace ZALVETIA.Common.UI.UserInterface.InfinityChallenge.InfinityGame.BoardUI
{
    /// <summary>
    /// Ties the class to this scene object path, so every id looked up in InitializeComponents has
    /// to exist in that scene.
    /// </summary>
    [SceneResource("FourElementsInfinity/BoardCommon/scene.object")]
    public class InfinityChallengeBoardPanelScreen 
        : InfinityChallengeBoardPanelScreenBase
    {
        /// <summary>
        /// Injected through the constructor and used only by InitRewardBenefit to build the chest
        /// icons.
        /// </summary>
        private readonly IBenefitIconsUiControlFactory _benefitIconsUiControlFactory;
        /// <summary>
        /// Root node of the scene; most other fields are looked up beneath it, directly or through
        /// a child, in InitializeComponents.
        /// </summary>
        protected ControlNode _puzzleInfinityBoardCommon;
        protected BoundsLayoutElementNode _contentScale;
        protected ControlNode _wheelContainer;
        protected ControlNode _wheelButton;
        protected ControlNode _disabledSpinTooltip;
        protected ControlNode _ribbonRounds;
        protected ButtonNode _closeBtn;
        protected ButtonNode _skipMissionButton;
        protected ButtonNode _mapButton;
        protected ControlNode _prizePanel;
        protected BitmapTextNode _roundNumTxt;
        protected ControlNode _boardHolder;
        protected ContainerNode _wheelHolder;
        protected ControlNode _wedgeValue;
        protected ControlNode _getToFinishArrow;
        protected ButtonNode _spinButton;
        protected ButtonNode _stopButton;
        protected ControlNode _skipPriceRibbon;
        protected ControlNode _commonSkipNotification;
        protected ControlNode _tooltip_skip;
        protected BitmapTextNode _grandPrizeAmount;
        protected ContainerNode _benefitGrand;
        protected LinearLayoutGroupNode _itemsHolderGrand;
        protected ControlNode _boardRewardTitle;
        protected BitmapTextNode _boardRewardAmount;
        protected ContainerNode _benefitBoard;
        protected LinearLayoutGroupNode _itemsHolderBoard;
        protected BitmapTextNode _wedgeValueTxt;
        protected BitmapTextNode _arrowValue;
        protected BitmapTextNode _skipCardPriceTxt;
        protected BitmapTextNode _commonSkipNotificationTxt;
        protected ContainerNode _skipParticlesStartHolder;
        protected ControlNode _tooltipMsg;

        /// <summary>
        /// Raised from button click handlers through ?.Invoke, so a click with no subscriber does
        /// nothing.
        /// </summary>
        public override event Action MapButtonClicked;
        public override event Action SpinButtonClicked;
        public override event Action StopButtonClicked;
        public override event Action TutorialButtonClicked;
        public override event Action BuySkipCardClicked;
        /// <summary>
        /// Hands the base class the holder nodes resolved in InitializeComponents; they are only
        /// valid after that method has run.
        /// </summary>
        protected override ControlNode BoardHolder { get { return _boardHolder; } }
        protected override ContainerNode WheelHolder { get { return _wheelHolder; } }
        protected override ControlNode WheelContainer { get { return _wheelContainer; } }
        /// <summary>
        /// Both toaster flags return true whatever the screen's state is.
        /// </summary>
        protected override bool IsToasterShowed { get { return true; } }
        protected override bool IsToasterHidden { get { return true; } }
        public override AbstractNode Node { get; }
        
        /// <summary>
        /// Only stores the factory; node lookups happen later in InitializeComponents.
        /// </summary>
        public InfinityChallengeBoardPanelScreen(ContainerNode node,
            IBenefitIconsUiControlFactory benefitIconsUiControlFactory)
            : base(node)
        {
            _benefitIconsUiControlFactory = benefitIconsUiControlFactory;
        }

        /// <summary>
        /// Runs the base initialization first, then applies the board-specific visuals from the
        /// parameters. The skip button handler is attached here rather than in OnInitialize, so
        /// each call adds one more handler.
        /// </summary>
        public override async Task InitializeAsync(InfinityChallengeBoardPanelScreenParams initParams)
        {
            await base.InitializeAsync(initParams);
            InitBoardName(initParams.BoardType);
            StartRewardSwitchingAnimationIfNeeded(initParams.IsLastBoard);

            // Round 1 leaves the ribbon in whatever state the scene starts with. From round 2 on,
            // the number is written through ToOrdinal and the ribbon is switched on, so round 3
            // goes through ToOrdinal(3) and then RibbonRounds_On.
            if (initParams.Round > 1)
            {
                _roundNumTxt.TextRenderer.Text = initParams.Round.ToOrdinal();
                RibbonRounds_On();
            }

            _skipMissionButton.Clicked += () =>
            {
                BuySkipCardClicked?.Invoke();
            };
        }

        /// <summary>
        /// The isGrandReward flag selects one whole slot: the grand text, container and items
        /// holder, or the board ones. Nothing already in the slot is cleared, so a second call for
        /// the same slot appends a second chest icon and more badges.
        /// </summary>
        public override async Task InitializeRewardAsync(InfinityReward infinityReward,
            List<AlbumSpecialItemBadgeUiControl> itemBadgeUiControls, bool isGrandReward = false)
        {
            // The coin text is set synchronously before the chest icon is awaited, so the amount
            // shows even while the icon is still loading.
            InitRewardFor(isGrandReward ? _grandPrizeAmount : _boardRewardAmount, infinityReward);
            await InitRewardBenefit(isGrandReward ? _benefitGrand : _benefitBoard, infinityReward);

            // Badges are appended in list order to the chosen layout group; an empty list adds
            // nothing.
            foreach (var c in itemBadgeUiControls)
            {
                if (isGrandReward)
                    _itemsHolderGrand.AddLayoutElementAsChild(c);
                else
                    _itemsHolderBoard.AddLayoutElementAsChild(c);
            }
        }

        protected override void CommonSkipNotificationIncrease()
        {
            CommonSkipNotification_Increase();
        }

        protected override void SetSkipNotificationText(string text)
        {
            _commonSkipNotificationTxt.TextRenderer.Text = text;
        }

        protected override void SetArrowValue(string text)
        {
            _arrowValue.TextRenderer.Text = text;
        }

        protected override void SetWedgeValue(string text)
        {
            _wedgeValueTxt.TextRenderer.Text = text;
        }

        protected override void GetToFinishArrowOn()
        {
            GetToFinishArrow_On();
        }

        protected override void EnableButtonState()
        {
            EnableButton();
        }

        protected override void DisableButtonState()
        {
            DisableButton();
        }

        protected override void WheelButtonStop()
        {
            WheelButton_Stop();
        }

        protected override void WheelButtonSpin()
        {
            WheelButton_Spin();
        }

        /// <summary>
        /// The message node is set to the last-board text before the tooltip is shown, so the
        /// tooltip never opens with a stale message. TooltipMsg_SkipMaxAmount is not used on this
        /// path.
        /// </summary>
        protected override void TooltipSkipShow()
        {
            TooltipMsg_SkipLastBoard();
            TooltipSkip_Show();
        }

        protected override void TooltipSkipHide()
        {
            TooltipSkip_Hide();
        }

        /// <summary>
        /// ShowWedgeValue is started but its task is not awaited. The returned task only tracks the
        /// container's Show event.
        /// </summary>
        protected override Task ShowWheelContainer()
        {
            ShowWedgeValue();
            return _wheelContainer.PostStateMachineEventAsync(States.Show);
        }

        protected override Task HideWheelContainer()
        {
            return _wheelContainer.PostStateMachineEventAsync(States.Hide);
        }

        protected override Task HideWedgeValue()
        {
            return _wedgeValue.PostStateMachineEventAsync(States.HideValue);
        }

        /// <summary>
        /// Awaitable counterpart of WedgeValue_ShowValue that posts through the node instead of
        /// sending to its state machine directly.
        /// </summary>
        protected override Task ShowWedgeValue()
        {
            // The state check keeps repeated ShowWheelContainer calls from re-posting ShowValue
            // while the value is already shown; in that case the method completes at once.
            if (_wedgeValue.IsInState(States.ShowValue)) 
                return Task.CompletedTask;
            
            return _wedgeValue.PostStateMachineEventAsync(States.ShowValue);
        }

        public override Task ShowValueAnimation()
        {
            return _wedgeValue.PostStateMachineEventAsync(States.ShowValueAnimation);
        }

        /// <summary>
        /// The segment id is written as plain integer text, so segment 7 shows "7".
        /// </summary>
        public override void UpdateWheelValue(int segmentId)
        {
            SetWedgeValue(segmentId.ToString());
        }

        public override void DisabledSpinTooltipOff()
        {
            DisabledSpinTooltip_Off();
        }

        /// <summary>
        /// Besides showing the tooltip, this moves the wheel button to its spin state and the spin
        /// button to its dis state, in that order.
        /// </summary>
        public override void DisabledSpinTooltipOn()
        {
            DisabledSpinTooltip_On();
            WheelButton_Spin();
            SpinButton_Dis();
        }

        public override void SpinButtonDis()
        {
            SpinButton_Dis();
        }

        public override void SpinButtonUp()
        {
            SpinButton_Up();
        }

        public override void GetToFinishArrowOff()
        {
            GetToFinishArrow_Off();
        }

        public override void StopButtonUp()
        {
            StopButton_Up();
        }

        public override void StopButtonDis()
        {
            StopButton_Dis();
        }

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
        /// Prices go through the fractional formatter, while reward coins in InitRewardFor use
        /// ToCommaSeparatedString.
        /// </summary>
        public override void UpdateBuySkipCardPrice(double price)
        {
            _skipCardPriceTxt.TextRenderer.Text = price.ToCommaSeparatedStringWithFractional();
        }

        /// <summary>
        /// The map, spin and stop clicks are wired here, after base.OnInitialize. The finish arrow
        /// is forced off, so it stays hidden until GetToFinishArrowOn is called.
        /// </summary>
        protected override void OnInitialize()
        {
            base.OnInitialize();

            _mapButton.Clicked += () => MapButtonClicked?.Invoke();
            _spinButton.Clicked += () => SpinButtonClicked?.Invoke();
            _stopButton.Clicked += () => StopButtonClicked?.Invoke();
            GetToFinishArrow_Off();
        }

        /// <summary>
        /// When disposing, the board and wheel holders are emptied before the base class disposes,
        /// so their children are detached first.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _boardHolder.RemoveAllChildren();
                _wheelHolder.RemoveAllChildren();
            }

            base.Dispose(disposing);
        }
        /// <summary>
        /// Only the close, map and skip buttons are toggled here. The spin and stop buttons are
        /// driven by their own state events instead.
        /// </summary>
        private void EnableButton()
        {
            _closeBtn.Disabled = false;
            _mapButton.Disabled = false;
            _skipMissionButton.Disabled = false;
        }

        private void DisableButton()
        {
            _closeBtn.Disabled = true;
            _mapButton.Disabled = true;
            _skipMissionButton.Disabled = true;
        }

        
        /// <summary>
        /// Converts the board type to an event name and posts it to the title node, which selects
        /// the title shown on the prize panel.
        /// </summary>
        private void InitBoardName(InfinityChallengeBoardType boardType)
        {
            var name = GetBoardNameStateByType(boardType);
            _boardRewardTitle.PostStateMachineEvent(name);
        }

        /// <summary>
        /// Each listed board type maps to the States constant of the same name; EarthRealm maps to
        /// EathRealm as that constant is spelled. Types outside the list take the default branch.
        /// </summary>
        private string GetBoardNameStateByType(InfinityChallengeBoardType boardType)
        {
            switch (boardType)
            {
                case InfinityChallengeBoardType.IsabellesEmpire:
                    return States.IsabellesEmpire;
                case InfinityChallengeBoardType.TayannasTemple:
                    return States.TayannasTemple;
                case InfinityChallengeBoardType.EarthRealm:
                    return States.EathRealm;
                case InfinityChallengeBoardType.AirRealm:
                    return States.AirRealm;
                case InfinityChallengeBoardType.FireRealm:
                    return States.FireRealm;
                case InfinityChallengeBoardType.WaterRealm:
                    return States.WaterRealm;
                default:
                    return "";
            }
        }


        /// <summary>
        /// Asks the factory for a default-size chest icon of the reward's chest type and adds it to
        /// the given container once the icon is ready.
        /// </summary>
        private async Task InitRewardBenefit(ContainerNode potNode, InfinityReward reward)
        {
            var chestIcon = await _benefitIconsUiControlFactory.GetBenefitIconUiControl(BenefitIconType.Chest,
                reward.ChestType, BenefitIconUiControlSize.Default);

            potNode.AddChild(chestIcon);
        }

        /// <summary>
        /// Writes the reward's coin count with comma grouping into the chosen text node.
        /// </summary>
        private void InitRewardFor(AbstractTextRendererNode textField, InfinityReward reward)
        {
            textField.TextRenderer.Text = reward.Coins.ToCommaSeparatedString();
        }

        /// <summary>
        /// The prize panel animation starts only when this is not the last board. On the last board
        /// the panel keeps its starting state.
        /// </summary>
        private void StartRewardSwitchingAnimationIfNeeded(bool isLastBoard)
        {
            if (!isLastBoard)
                _prizePanel.PostStateMachineEvent(States.Anim);
        }

        #region State machines

        /// <summary>
        /// The methods in this region send a States constant straight to one node's state machine
        /// through StateMachine.SendEvent and return nothing. Some of them back the overrides
        /// above, such as GetToFinishArrow_On and SpinButton_Dis; the rest are only reachable from
        /// outside.
        /// </summary>
        public void WheelContainer_Init()
        {
            _wheelContainer.StateMachine.SendEvent(States.Init);
        }

        public void WheelContainer_Show()
        {
            _wheelContainer.StateMachine.SendEvent(States.Show);
        }

        public void WheelContainer_Shown()
        {
            _wheelContainer.StateMachine.SendEvent(States.Shown);
        }

        public void WheelContainer_Hide()
        {
            _wheelContainer.StateMachine.SendEvent(States.Hide);
        }

        public void WedgeValue_Init()
        {
            _wedgeValue.StateMachine.SendEvent(States.Init);
        }

        public void WedgeValue_ShowValue()
        {
            _wedgeValue.StateMachine.SendEvent(States.ShowValue);
        }
        
        public void WedgeValue_ShowValueAnimation()
        {
            _wedgeValue.StateMachine.SendEvent(States.ShowValueAnimation);
        }

        public void WedgeValue_HideValue()
        {
            _wedgeValue.StateMachine.SendEvent(States.HideValue);
        }

        public void GetToFinishArrow_On()
        {
            _getToFinishArrow.StateMachine.SendEvent(States.On);
        }

        public void GetToFinishArrow_Off()
        {
            _getToFinishArrow.StateMachine.SendEvent(States.Off);
        }

        public void WheelButton_Spin()
        {
            _wheelButton.StateMachine.SendEvent(States.Spin);
        }

        public void WheelButton_Stop()
        {
            _wheelButton.StateMachine.SendEvent(States.Stop);
        }

        public void SpinButton_Up()
        {
            _spinButton.StateMachine.SendEvent(States.Up);
        }

        public void SpinButton_Dis()
        {
            _spinButton.StateMachine.SendEvent(States.Dis);
        }

        public void StopButton_Up()
        {
            _stopButton.StateMachine.SendEvent(States.Up);
        }

        public void StopButton_Dis()
        {
            _stopButton.StateMachine.SendEvent(States.Dis);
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

        public void TooltipSkip_Hide()
        {
            _tooltip_skip.StateMachine.SendEvent(States.Hide);
        }

        public void TooltipSkip_Show()
        {
            _tooltip_skip.StateMachine.SendEvent(States.Show);
        }

        public void TooltipMsg_SkipLastBoard()
        {
            _tooltipMsg.StateMachine.SendEvent(States.SkipLastBoard);
        }

        public void TooltipMsg_SkipMaxAmount()
        {
            _tooltipMsg.StateMachine.SendEvent(States.SkipMaxAmount);
        }

        public void MapButton_Up()
        {
            _mapButton.StateMachine.SendEvent(States.Up);
        }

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

        public void BoardRewardTitle_IsabellesEmpire()
        {
            _boardRewardTitle.StateMachine.SendEvent(States.IsabellesEmpire);
        }

        public void BoardRewardTitle_TayannasTemple()
        {
            _boardRewardTitle.StateMachine.SendEvent(States.TayannasTemple);
        }

        public void BoardRewardTitle_EathRealm()
        {
            _boardRewardTitle.StateMachine.SendEvent(States.EathRealm);
        }

        public void BoardRewardTitle_AirRealm()
        {
            _boardRewardTitle.StateMachine.SendEvent(States.AirRealm);
        }

        public void BoardRewardTitle_FireRealm()
        {
            _boardRewardTitle.StateMachine.SendEvent(States.FireRealm);
        }

        public void BoardRewardTitle_WaterRealm()
        {
            _boardRewardTitle.StateMachine.SendEvent(States.WaterRealm);
        }

        public void RibbonRounds_Off()
        {
            _ribbonRounds.StateMachine.SendEvent(States.Off);
        }

        public void RibbonRounds_On()
        {
            _ribbonRounds.StateMachine.SendEvent(States.On);
        }

        #endregion

		/// <summary>
		/// The order of lookups matters because each child is searched under a field assigned on an
		/// earlier line. For example, _spinButton is found under _wheelButton, which is found under
		/// _puzzleInfinityBoardCommon. Moving a line above its parent's lookup would search under a
		/// field that is still unassigned. The base implementation runs last, once every field is
		/// set.
		/// </summary>
		protected override void InitializeComponents() 
		{
			_puzzleInfinityBoardCommon = _sceneObject.FindById<ControlNode>("PuzzleInfinityBoardCommon");
			_contentScale = _puzzleInfinityBoardCommon.FindById<BoundsLayoutElementNode>("contentScale");
			_wheelContainer = _puzzleInfinityBoardCommon.FindById<ControlNode>("wheelContainer");
			_wheelButton = _puzzleInfinityBoardCommon.FindById<ControlNode>("wheelButton");
			_disabledSpinTooltip = _puzzleInfinityBoardCommon.FindById<ControlNode>("disabledSpinTooltip");
			_closeBtn = _puzzleInfinityBoardCommon.FindById<ButtonNode>("CloseBtn");
			_skipMissionButton = _puzzleInfinityBoardCommon.FindById<ButtonNode>("skipMissionButton");
			_mapButton = _puzzleInfinityBoardCommon.FindById<ButtonNode>("mapButton");
			_prizePanel = _puzzleInfinityBoardCommon.FindById<ControlNode>("prizePanel");
			_ribbonRounds = _puzzleInfinityBoardCommon.FindById<ControlNode>("ribbonRounds");
			_roundNumTxt = _puzzleInfinityBoardCommon.FindById<BitmapTextNode>("roundNumTxt");
			// The board holder sits under the content scale node, not directly under the root like
			// its neighbours.
			_boardHolder = _contentScale.FindById<ControlNode>("boardHolder");
			_wheelHolder = _wheelContainer.FindById<ContainerNode>("wheelHolder");
			_wedgeValue = _wheelContainer.FindById<ControlNode>("wedgeValue");
			_getToFinishArrow = _wheelContainer.FindById<ControlNode>("getToFinishArrow");
			_spinButton = _wheelButton.FindById<ButtonNode>("spinButton");
			_stopButton = _wheelButton.FindById<ButtonNode>("stopButton");
			// The skip price ribbon, the notification and the tooltip are all children of the skip
			// mission button, so _skipMissionButton must be resolved first.
			_skipPriceRibbon = _skipMissionButton.FindById<ControlNode>("skipPriceRibbon");
			_commonSkipNotification = _skipMissionButton.FindById<ControlNode>("commonSkipNotification");
			_tooltip_skip = _skipMissionButton.FindById<ControlNode>("tooltip_skip");
			_grandPrizeAmount = _prizePanel.FindById<BitmapTextNode>("grandPrizeAmount");
			_benefitGrand = _prizePanel.FindById<ContainerNode>("benefitGrand");
			_itemsHolderGrand = _prizePanel.FindById<LinearLayoutGroupNode>("itemsHolderGrand");
			_boardRewardTitle = _prizePanel.FindById<ControlNode>("boardRewardTitle");
			_boardRewardAmount = _prizePanel.FindById<BitmapTextNode>("boardRewardAmount");
			_benefitBoard = _prizePanel.FindById<ContainerNode>("benefitBoard");
			_itemsHolderBoard = _prizePanel.FindById<LinearLayoutGroupNode>("itemsHolderBoard");
			// The text nodes are leaves found under their already resolved parent controls.
			_wedgeValueTxt = _wedgeValue.FindById<BitmapTextNode>("wedgeValueTxt");
			_arrowValue = _getToFinishArrow.FindById<BitmapTextNode>("arrowValue");
			_skipCardPriceTxt = _skipPriceRibbon.FindById<BitmapTextNode>("skipCardPriceTxt");
			_commonSkipNotificationTxt = _commonSkipNotification.FindById<BitmapTextNode>("commonSkipNotificationTxt");
			_skipParticlesStartHolder = _commonSkipNotification.FindById<ContainerNode>("skipParticlesStartHolder");
			_tooltipMsg = _tooltip_skip.FindById<ControlNode>("tooltipMsg");
			base.InitializeComponents();
		}
	
        #region States
        /// <summary>
        /// Event names sent to the scene's state machines; each string must match an event defined
        /// in the scene. The same constant serves several nodes, for example Show for both the
        /// wheel container and the skip tooltip, and On for the arrow, the tooltip and the ribbon.
        /// </summary>
        public static class States
        {
            public const string Init = "init";
            public const string Show = "show";
            public const string Shown = "shown";
            public const string Hide = "hide";
            public const string ShowValue = "showValue";
            public const string ShowValueAnimation = "showValueAnimation";
            public const string HideValue = "hideValue";
            public const string On = "on";
            public const string Off = "off";
            public const string Spin = "spin";
            public const string Stop = "stop";
            public const string Up = "up";
            public const string Dis = "dis";
            public const string Default = "default";
            public const string Regular = "regular";
            public const string Sale = "sale";
            public const string Increase = "increase";
            public const string SkipLastBoard = "skip_last_board";
            public const string SkipMaxAmount = "skip_max_amount";
            public const string Anim = "anim";
            public const string Loop = "loop";
            public const string IsabellesEmpire = "IsabellesEmpire";
            public const string TayannasTemple = "TayannasTemple";
            public const string EathRealm = "EathRealm";
            public const string AirRealm = "AirRealm";
            public const string FireRealm = "FireRealm";
            public const string WaterRealm = "WaterRealm";
        }
        #endregion
    }
}
