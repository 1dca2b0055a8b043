/*
 * Implements a chest popup view on a scene object. InitializeComponents looks up named nodes and
 * stores them in fields; the remaining members either hand those nodes to the base popup or change
 * what the scene shows. Nearly every visual change is a string event from the nested States class,
 * sent to one node's state machine, while texts are written straight into bitmap text nodes.
 * SetButtonState chooses a button layout for a ChestType, subscribes buttons that close the popup
 * with a ChestCloseResult, and points the private balance label at the text node inside that
 * layout. Until SetButtonState has run once, SetStarBalance and GetSparesBalanceText see a null
 * label.
 */
using System;
using System.Threading.Tasks;
using Evtero.Ext;
using Evtero.Utils;
using ZALVETIA.Common.UI.Model.Collectibles.Models;
using ZALVETIA.Common.UI.UserInterface.CollectiblesCommon;
using ZALVETIA.Common.UI.UserInterface.BenefitIcons.Factory;
using ZALVETIA.Common.UI.UserInterface.CollectiblesCommon.ChestPopup;
using ZALVETIA.Common.UserInterface.Collectibles.Chest;
using ZALVETIA.Common.UserInterface.Popups.Buy.Coins;
using ZALVETIA.Common.UserInterface.Widgets.SwipeTable;
using Evtero.Components;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Layout;
using Evtero.Scene.V3.Widgets;
using Slots.Common.API.Model.Collectibles;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;
using Evtero.Fsm;
using Evtero.Events;

namespace ZALVETIA.Common.UI.UserInterface.LantavexJourney.ChestPopup
{
	/// <summary>
	/// Scene resource path for this popup. InitializeComponents starts its node lookups from
	/// _sceneObject, which is not assigned in this class.
	/// </summary>
	[SceneResource("LantavexJourney/PotPopup/scene.object")]
	public class LantavexJourneyChestPopup : BaseAlbumPotPopup, ITooltipablePopup
    {
        /// <summary>
        /// Hands out the convertHolder container that sits inside convertBtnWithTooltip on the
        /// convert button. It is null until InitializeComponents has assigned it.
        /// </summary>
        public ContainerNode TooltipHolder
        {
            get
            {
                return _convertHolder;
            }
        }

        /// <summary>
        /// Adds no state of its own: all four arguments go to the base constructor.
        /// BenefitIconsUiControlFactory is later read back through the base to build the chest
        /// icon.
        /// </summary>
        public LantavexJourneyChestPopup(ContainerNode node, ScreenManager screenManager, CollectibleChestPageFactory pageFactory, IBenefitIconsUiControlFactory benefitIconsUiControlFactory) : base(node, screenManager, pageFactory, benefitIconsUiControlFactory)
        {
        }
        
        /// <summary>
        /// Always reports the back press as handled. When AceCardExists is true, the base handler
        /// is skipped, so back navigation has no effect in that state. Otherwise the base handler
        /// runs and its own return value is dropped.
        /// </summary>
        public override bool OnNavigateBack()
        {
            if(AceCardExists) { return true; }

            base.OnNavigateBack();
            return true;
        }

        /// <summary>
        /// Wires the go-to-grounds button to close with OpenMiniGame, the same result the
        /// tutorial's see-your-collection button produces in ShowTutorial. fakeBtn in the
        /// walkthrough node only has AcceptAllTouchEvent called on it and gets no click handler.
        /// </summary>
        protected override void InitializeButtons()
        {
            _goToGroundsBtn.Clicked += () =>
            {
                this.Close(new ChestCloseResult { CloseAction = ChestCloseAction.OpenMiniGame });
            };

            _fakeBtn.AcceptAllTouchEvent();
        }

        /// <summary>
        /// The four getters below give the base popup its nodes: pot holder, item image bounds,
        /// animation holder and balance label. Each returns a field set in InitializeComponents.
        /// </summary>
        protected override ContainerNode GetPotHolder()
        {
            return _potHolder;
        }

        protected override ContainerNode GetItemImageBounds()
        {
            return _itemImageBounds;
        }

        protected override ContainerNode GetAnimationHolder()
        {
            return _animationHolder;
        }

        /// <summary>
        /// Returns whichever label SetButtonState last selected, not a fixed node. The result
        /// therefore changes with the button layout and is null before SetButtonState runs.
        /// </summary>
        protected override BitmapTextNode GetSparesBalanceText()
        {
            return _currentSparesBalanceText;
        }

        /// <summary>
        /// The base toggles the paging arrows through these four overrides. Enabling sends "up" and
        /// disabling sends "inactive" to the arrow button inside each arrow container; neither
        /// shows nor hides the container itself.
        /// </summary>
        protected override void EnableNextButton()
        {
            ArrowRightContainerarrow_Up();
        }

        protected override void DisableNextButton()
        {
            ArrowRightContainerarrow_Inactive();
        }

        protected override void EnablePreviousButton()
        {
            ArrowLeftContainerarrow_Up();
        }

        protected override void DisablePreviousButton()
        {
            ArrowLeftContainerarrow_Inactive();
        }

        /// <summary>
        /// Only Left and Right page changes play the transition sound; any other
        /// PageChangedDirection value changes pages silently.
        /// </summary>
        protected override void SwipeTableOnPageChanged(PageChangedDirection direction)
        {
            if (direction == PageChangedDirection.Left || direction == PageChangedDirection.Right)
                TransitionSound_SoundPlay();
        }

	    /// <summary>
	    /// Shows both arrow containers at once. Whether each arrow is in its up or inactive state
	    /// is set separately through the Enable/Disable overrides.
	    /// </summary>
	    public override void ShowSummaryArrows()
	    {
		    ArrowLeftContainer_Show();
		    ArrowRightContainer_Show();
        }

        /// <summary>
        /// Writes the count with plain ToString, so 1500 shows as "1500". SetStarBalance uses
        /// ToCommaSeparatedString instead.
        /// </summary>
        public override void SetCardsCount(int value)
        {
            _moreItemsitemsTxt.TextRenderer.Text = value.ToString();
        }        
        
        public override void SetChestTitle(string name)
        {
            _titleChestField.TextRenderer.Text = name;            
        }

        /// <summary>
        /// Writes to itemsName, the multiline text nested under the walkthrough's itemsTxt
        /// container.
        /// </summary>
        public override void SetWalkthoughtItemName(string name)
        {
            _itemsName.TextRenderer.Text = name;
        }

        /// <summary>
        /// Marks the popup as a tutorial pot and opens walkthrough page 7. nextBtn7 and nextBtn8
        /// each send their page's hide event, and see-your-collection closes with OpenMiniGame.
        /// </summary>
        public override void ShowTutorial()
        {            
            _isTutorialPot = true;
            WalkthroughStates_Page7Show();
            _nextBtn7.Clicked += WalkthroughStates_Page7Hide;
            _nextBtn8.Clicked += WalkthroughStates_Page8Hide;
            _seeYourCollectionBtn.Clicked += () =>
            {
                Close(new ChestCloseResult { CloseAction = ChestCloseAction.OpenMiniGame });
            };
        }

        /// <summary>
        /// Wires the arrow buttons to the base ClickNextButton and ClickPreviousButton, then builds
        /// the paged summary table. Handlers are added with +=.
        /// </summary>
        public override void InitSummaryScroll(int summaryPageCount)
        {
            _arrowRightContainerarrow.Clicked += ClickNextButton;
            _arrowLeftContainerarrow.Clicked += ClickPreviousButton;
            
            // RewindOneNavigationBehavior receives this popup and the page count; it is the only
            // behavior given to the aggregator.
            var navigationBehavior = new RewindOneNavigationBehavior(this, summaryPageCount);
            
            var aggregator = new ScrollControlsBehaviorAggregator(
                navigationBehavior);
                
            
            // The table has summaryPageCount pages of AlbumPotSummaryUiControl, with object as the
            // data type. It is laid out in itemsPagePlaceholder at the size of scenePotPopup's
            // bounding rect.
            CreateTable<object, AlbumPotSummaryUiControl>(
                aggregator,
                _scenePotPopup.BoundingRect.ToSize(),
                _itemsPagePlaceholder,
                summaryPageCount);
        }

        /// <summary>
        /// Writes to the label chosen by SetButtonState, so SetButtonState has to run first.
        /// CheckCollection sends the text to the check-your-collection button and ConvertForced to
        /// the stars-convert button. The other three Convert values send it to the sparesTxt node
        /// under buttonsStates.
        /// </summary>
        public override void SetStarBalance(int starBalance)
        {
            _currentSparesBalanceText.TextRenderer.Text = starBalance.ToCommaSeparatedString();
        }

        /// <summary>
        /// Each ChestType picks a button layout and click wiring, and repoints
        /// _currentSparesBalanceText to the balance text inside that layout. A value with no case
        /// does nothing, leaving the label and handlers as they were. chestStarConverterInfo is
        /// read only by the two cases that call SetupAvailableStarConverterChest.
        /// </summary>
        public override void SetButtonState(ChestStarConverterInfo chestStarConverterInfo, ChestType chestState)
        {
            switch (chestState)
            {
                case ChestType.CheckCollection:
                    SetDefaultButtonState();
                    break;
                // Forced conversion switches to the stars-convert layout and hides the close
                // button. The stars-convert button closes the popup with OpenAlbumStarConverter.
                case ChestType.ConvertForced:
                    ButtonsStates_StarsConvert();
                    
                    DisableCloseButton();
                    // SetupAvailableStarConverterChest is async void, so this call returns at its
                    // first await. The chest icon is added later, after the switch has finished.
                    SetupAvailableStarConverterChest(chestStarConverterInfo.StarConverterChestType);

                    _starsConvertBtn.Clicked += () => { Close(new ChestCloseResult { CloseAction = ChestCloseAction.OpenAlbumStarConverter }); };

                    // From here, the balance goes to the label inside the stars-convert button.
                    _currentSparesBalanceText = _starsConvertBtnsparesTxtsparesTxt;                    
                    break;
                // No buttonsStates event is sent in this case. Both the convert button and the
                // item-location button get close handlers, with OpenAlbumStarConverter and
                // OpenItemLocation respectively.
                case ChestType.ConvertAvailable:
                    SetupAvailableStarConverterChest(chestStarConverterInfo.StarConverterChestType);
					_convertItemLocationBtn.Clicked += () => { Close(new ChestCloseResult { CloseAction = ChestCloseAction.OpenAlbumStarConverter }); };
		            _itemLocationBtn.Clicked += () => { Close(new ChestCloseResult { CloseAction = ChestCloseAction.OpenItemLocation }); };

                    _currentSparesBalanceText = _sparesTxtsparesTxt;                    
                    break;
                // Puts the convert button in its inactive state and subscribes the same two close
                // handlers as ConvertAvailable. No chest icon is set up.
                case ChestType.ConvertDisable:
                    ConvertItemLocationBtn_Inactive();

                    _convertItemLocationBtn.Clicked += () => { Close(new ChestCloseResult { CloseAction = ChestCloseAction.OpenAlbumStarConverter }); };
		            _itemLocationBtn.Clicked += () => { Close(new ChestCloseResult { CloseAction = ChestCloseAction.OpenItemLocation }); };

                    _currentSparesBalanceText = _sparesTxtsparesTxt;                    
                    break;
                // Only the item-location button is wired here. The convert button gets no close
                // handler, so SubscribeShowTooltip is the way to react to its clicks.
                case ChestType.ConvertDisableWithTooltip:
	                ConvertItemLocationBtn_Inactive();
		            _itemLocationBtn.Clicked += () => { Close(new ChestCloseResult { CloseAction = ChestCloseAction.OpenItemLocation }); };

		            _currentSparesBalanceText = _sparesTxtsparesTxt;
		            break;
            }
        }

        /// <summary>
        /// In the check-collection layout, the balance goes to the label inside the
        /// check-your-collection button. That button is subscribed with the Close method group
        /// instead of a lambda building a ChestCloseResult.
        /// </summary>
        private void SetDefaultButtonState()
        {
            ButtonsStates_CheckCollcection();
            _currentSparesBalanceText = _checkYourCollectionBtnsparesTxtsparesTxt;                                
            _checkYourCollectionBtn.Clicked += this.Close;
        }

	    /// <summary>
	    /// Each click on the convert button awaits the supplied showAsync. In ConvertAvailable and
	    /// ConvertDisable, that same button also carries the OpenAlbumStarConverter close handler
	    /// added by SetButtonState.
	    /// </summary>
	    public void SubscribeShowTooltip(Func<Task> showAsync)
	    {
		    _convertItemLocationBtn.Clicked += async () => { await showAsync(); };
	    }

        /// <summary>
        /// Turns the chest indicator on and adds a default-size Chest benefit icon for the given
        /// type id into chestIndicatorHolder. Being async void, it cannot be awaited, and an
        /// exception from the factory call does not reach SetButtonState.
        /// </summary>
        private async void SetupAvailableStarConverterChest(int starConverterChestTypeId)
        {
            // An id of 0 returns before anything changes, so the indicator state and holder stay
            // as they were.
            if(starConverterChestTypeId == default(int))
                return;

            // The indicator is switched on before the await, so it can appear before the icon has
            // been added.
            ChestButtonIndicatorStates_On();

            var starConverterChestIcon = await BenefitIconsUiControlFactory.GetBenefitIconUiControl(BenefitIconType.Chest, starConverterChestTypeId, BenefitIconUiControlSize.Default);
            _chestIndicatorHolder.AddChild(starConverterChestIcon);
        }

        /// <summary>
        /// Builds "chest{chestType}" and sends it only if titlePots has a state with that id;
        /// otherwise it sends chest21. For example, 45 becomes "chest45" and is sent when
        /// FindStateById finds it, while an id with no matching state falls back to "chest21". The
        /// built strings match the ChestN constants, so this reaches the same states as the
        /// TitlePots_ChestN helpers.
        /// </summary>
        public override void SetChestType(int chestType)
        {
            if (_titlePots.StateMachine.FindStateById(String.Format("chest{0}", chestType)) == null)
                _titlePots.StateMachine.SendEvent(States.Chest21);
            else _titlePots.StateMachine.SendEvent(String.Format("chest{0}", chestType));
        }

        /// <summary>
        /// Sends "group{groupState}" wrapped in a ParamEvent&lt;string&gt;; for example, 3 gives
        /// "group3", the value of States.Group3. Unlike SetChestType, there is no FindStateById
        /// check, so a number without a matching state gets no fallback.
        /// </summary>
        public override void SetInitTutorialIndicationState(int groupState)
        {
            _indicationStates.StateMachine.SendEvent(new ParamEvent<string>(String.Format("group{0}", groupState)));
        }

        /// <summary>
        /// Follows the same pattern for stars: 4 becomes "4_stars", equal to States.N4Stars. It is
        /// sent as a ParamEvent&lt;string&gt; with no existence check.
        /// </summary>
        public override void SetRareness(int starCount)
        {
            _stars.StateMachine.SendEvent(new ParamEvent<string>(String.Format("{0}_stars", starCount)));
        }

        /// <summary>
        /// Maps each trigger type to one chest indicator state. TimedGift and RushFastPrize share
        /// the rush state, and any trigger not listed falls to the empty state.
        /// </summary>
        public override void SetPotSource(CollectiblesTriggerType triggerType)
        {
            switch (triggerType)
            {
                case CollectiblesTriggerType.Spin:
                    ChestIndicatorStates_Spin();
                    break;
                case CollectiblesTriggerType.LevelUp:
                    ChestIndicatorStates_LevelUp();
                    break;
                case CollectiblesTriggerType.DailyChallenge:
                    ChestIndicatorStates_Challenge();
                    break;
                case CollectiblesTriggerType.Purchase:
                    ChestIndicatorStates_Purchase();
                    break;
                case CollectiblesTriggerType.Contest:
                    ChestIndicatorStates_Contest();
                    break;
                case CollectiblesTriggerType.TimedGift:
                case CollectiblesTriggerType.RushFastPrize:
                    ChestIndicatorStates_Rush();
                    break;
                case CollectiblesTriggerType.Leprechaun:
                    ChestIndicatorStates_Leprechaun();
                    break;
                case CollectiblesTriggerType.VideoAds:
                    ChestIndicatorStates_VideoAds();
                    break;
                default:
                    ChestIndicatorStates_Empty();
                    break;
            }
        }

        /// <summary>
        /// These wrappers let the base drive single scene states without knowing node names:
        /// more-items, the three spares animation positions, the spares star animation and the
        /// arrow animation.
        /// </summary>
        public override void ShowMoreItems()
        {
            MoreItems_Show();
        }

        public override void SparesAnimationRight()
        {
            SparesAnimationStates_Right();
        }

        public override void SparesAnimationMiddle()
        {
            SparesAnimationStates_Middle();
        }

        public override void SparesAnimationPhoenix()
        {
            SparesAnimationStates_Phoenix();
        }

        public override void SparesAnimationShow()
        {
            SparesStarAnimation_Show();
        }

        public override void ArrowAnimationShow()
        {
            ArrowAnimation_ShowAnim();
        }

        /// <summary>
        /// Switches the buttons node to the goToGrounds layout, whose button InitializeButtons
        /// already wired to close with OpenMiniGame.
        /// </summary>
        public override void SetPhoenixState()
        {
            ButtonsStates_GoToGrounds();
        }

        /// <summary>
        /// Hides the close button node directly through Hidden rather than through a state event.
        /// </summary>
        public override void DisableCloseButton()
        {
            _closeBtn.Hidden = true;
        }

        /// <summary>
        /// From here on, each public method sends one States constant to one node's state machine
        /// and does nothing else. Each name is the field name followed by the event. Several are
        /// called by the overrides above.
        /// </summary>
        public void CloseBtn_Up()
        {
            _closeBtn.StateMachine.SendEvent(States.Up);
        }

        public void ArrowRightContainer_Hide()
        {
            _arrowRightContainer.StateMachine.SendEvent(States.Hide);
        }

        public void ArrowRightContainer_Show()
        {
            _arrowRightContainer.StateMachine.SendEvent(States.Show);
        }

        public void ArrowRightContainerarrow_Up()
        {
            _arrowRightContainerarrow.StateMachine.SendEvent(States.Up);
        }

        public void ArrowRightContainerarrow_Inactive()
        {
            _arrowRightContainerarrow.StateMachine.SendEvent(States.Inactive);
        }

        public void ArrowAnimation_HideAnim()
        {
            _arrowAnimation.StateMachine.SendEvent(States.HideAnim);
        }

        public void ArrowAnimation_ShowAnim()
        {
            _arrowAnimation.StateMachine.SendEvent(States.ShowAnim);
        }

        public void ArrowLeftContainer_Hide()
        {
            _arrowLeftContainer.StateMachine.SendEvent(States.Hide);
        }

        public void ArrowLeftContainer_Show()
        {
            _arrowLeftContainer.StateMachine.SendEvent(States.Show);
        }

        public void ArrowLeftContainerarrow_Up()
        {
            _arrowLeftContainerarrow.StateMachine.SendEvent(States.Up);
        }

        public void ArrowLeftContainerarrow_Inactive()
        {
            _arrowLeftContainerarrow.StateMachine.SendEvent(States.Inactive);
        }

        /// <summary>
        /// The buttonsStates node switches among the item-location, stars-convert, go-to-grounds
        /// and check-collection layouts. SetButtonState and SetPhoenixState use three of these.
        /// </summary>
        public void ButtonsStates_ItemLocation()
        {
            _buttonsStates.StateMachine.SendEvent(States.ItemLocation);
        }

        public void ButtonsStates_StarsConvert()
        {
            _buttonsStates.StateMachine.SendEvent(States.StarsConvert);
        }

        public void ButtonsStates_GoToGrounds()
        {
            _buttonsStates.StateMachine.SendEvent(States.GoToGrounds);
        }

        public void ButtonsStates_CheckCollcection()
        {
            _buttonsStates.StateMachine.SendEvent(States.CheckCollcection);
        }

        public void ConvertItemLocationBtn_Up()
        {
            _convertItemLocationBtn.StateMachine.SendEvent(States.Up);
        }

        public void ConvertItemLocationBtn_Inactive()
        {
            _convertItemLocationBtn.StateMachine.SendEvent(States.Inactive);
        }

        public void ItemLocationBtn_Up()
        {
            _itemLocationBtn.StateMachine.SendEvent(States.Up);
        }

        public void StarsConvertBtn_Up()
        {
            _starsConvertBtn.StateMachine.SendEvent(States.Up);
        }

        public void GoToGroundsBtn_Up()
        {
            _goToGroundsBtn.StateMachine.SendEvent(States.Up);
        }

        public void CheckYourCollectionBtn_Up()
        {
            _checkYourCollectionBtn.StateMachine.SendEvent(States.Up);
        }

        /// <summary>
        /// Toggles chestButtonIndicatorStates, the parent of chestIndicatorHolder.
        /// SetupAvailableStarConverterChest sends on; only this method sends off.
        /// </summary>
        public void ChestButtonIndicatorStates_Off()
        {
            _chestButtonIndicatorStates.StateMachine.SendEvent(States.Off);
        }

        public void ChestButtonIndicatorStates_On()
        {
            _chestButtonIndicatorStates.StateMachine.SendEvent(States.On);
        }

        /// <summary>
        /// Spares animation positions, reached from the base through SparesAnimationRight,
        /// SparesAnimationMiddle and SparesAnimationPhoenix.
        /// </summary>
        public void SparesAnimationStates_Empty()
        {
            _sparesAnimationStates.StateMachine.SendEvent(States.Empty);
        }

        public void SparesAnimationStates_Middle()
        {
            _sparesAnimationStates.StateMachine.SendEvent(States.Middle);
        }

        public void SparesAnimationStates_Right()
        {
            _sparesAnimationStates.StateMachine.SendEvent(States.Right);
        }

        public void SparesAnimationStates_Phoenix()
        {
            _sparesAnimationStates.StateMachine.SendEvent(States.Phoenix);
        }

        public void SparesStarAnimation_Hide()
        {
            _sparesStarAnimation.StateMachine.SendEvent(States.Hide);
        }

        public void SparesStarAnimation_Show()
        {
            _sparesStarAnimation.StateMachine.SendEvent(States.Show);
        }

        /// <summary>
        /// Chest indicator states used by SetPotSource: one per trigger group, plus empty.
        /// </summary>
        public void ChestIndicatorStates_Empty()
        {
            _chestIndicatorStates.StateMachine.SendEvent(States.Empty);
        }

        public void ChestIndicatorStates_Spin()
        {
            _chestIndicatorStates.StateMachine.SendEvent(States.Spin);
        }

        public void ChestIndicatorStates_LevelUp()
        {
            _chestIndicatorStates.StateMachine.SendEvent(States.LevelUp);
        }

        public void ChestIndicatorStates_Contest()
        {
            _chestIndicatorStates.StateMachine.SendEvent(States.Contest);
        }

        public void ChestIndicatorStates_Purchase()
        {
            _chestIndicatorStates.StateMachine.SendEvent(States.Purchase);
        }

        public void ChestIndicatorStates_Challenge()
        {
            _chestIndicatorStates.StateMachine.SendEvent(States.Challenge);
        }

        public void ChestIndicatorStates_Rush()
        {
            _chestIndicatorStates.StateMachine.SendEvent(States.Rush);
        }

        public void ChestIndicatorStates_Leprechaun()
        {
            _chestIndicatorStates.StateMachine.SendEvent(States.Leprechaun);
        }

        public void ChestIndicatorStates_VideoAds()
        {
            _chestIndicatorStates.StateMachine.SendEvent(States.VideoAds);
        }

        /// <summary>
        /// These send a fixed chestN event without the FindStateById check that SetChestType
        /// performs, so they bypass its chest21 fallback.
        /// </summary>
        public void TitlePots_Chest3()
        {
            _titlePots.StateMachine.SendEvent(States.Chest3);
        }

        public void TitlePots_Chest4()
        {
            _titlePots.StateMachine.SendEvent(States.Chest4);
        }

        public void TitlePots_Chest5()
        {
            _titlePots.StateMachine.SendEvent(States.Chest5);
        }

        public void TitlePots_Chest7()
        {
            _titlePots.StateMachine.SendEvent(States.Chest7);
        }

        public void TitlePots_Chest8()
        {
            _titlePots.StateMachine.SendEvent(States.Chest8);
        }

        public void TitlePots_Chest21()
        {
            _titlePots.StateMachine.SendEvent(States.Chest21);
        }

        public void TitlePots_Chest22()
        {
            _titlePots.StateMachine.SendEvent(States.Chest22);
        }

        public void TitlePots_Chest23()
        {
            _titlePots.StateMachine.SendEvent(States.Chest23);
        }

        public void TitlePots_Chest24()
        {
            _titlePots.StateMachine.SendEvent(States.Chest24);
        }

        public void TitlePots_Chest25()
        {
            _titlePots.StateMachine.SendEvent(States.Chest25);
        }

        public void TitlePots_Chest26()
        {
            _titlePots.StateMachine.SendEvent(States.Chest26);
        }

        public void TitlePots_Chest27()
        {
            _titlePots.StateMachine.SendEvent(States.Chest27);
        }

        public void TitlePots_Chest28()
        {
            _titlePots.StateMachine.SendEvent(States.Chest28);
        }

        public void TitlePots_Chest31()
        {
            _titlePots.StateMachine.SendEvent(States.Chest31);
        }

        public void TitlePots_Chest32()
        {
            _titlePots.StateMachine.SendEvent(States.Chest32);
        }

        public void TitlePots_Chest33()
        {
            _titlePots.StateMachine.SendEvent(States.Chest33);
        }

        public void TitlePots_Chest40()
        {
            _titlePots.StateMachine.SendEvent(States.Chest40);
        }

        public void TitlePots_Chest41()
        {
            _titlePots.StateMachine.SendEvent(States.Chest41);
        }

        public void TitlePots_Chest42()
        {
            _titlePots.StateMachine.SendEvent(States.Chest42);
        }

        public void TitlePots_Chest43()
        {
            _titlePots.StateMachine.SendEvent(States.Chest43);
        }

        public void TitlePots_Chest44()
        {
            _titlePots.StateMachine.SendEvent(States.Chest44);
        }

        public void TitlePots_Chest45()
        {
            _titlePots.StateMachine.SendEvent(States.Chest45);
        }

        public void TitlePots_Chest46()
        {
            _titlePots.StateMachine.SendEvent(States.Chest46);
        }

        public void TitlePots_Chest47()
        {
            _titlePots.StateMachine.SendEvent(States.Chest47);
        }

        public void TitlePots_Chest48()
        {
            _titlePots.StateMachine.SendEvent(States.Chest48);
        }

        public void TitlePots_Chest49()
        {
            _titlePots.StateMachine.SendEvent(States.Chest49);
        }

        public void TitlePots_Chest50()
        {
            _titlePots.StateMachine.SendEvent(States.Chest50);
        }

        public void TitlePots_Chest51()
        {
            _titlePots.StateMachine.SendEvent(States.Chest51);
        }

        public void TitlePots_Chest52()
        {
            _titlePots.StateMachine.SendEvent(States.Chest52);
        }

        public void TitlePots_Chest53()
        {
            _titlePots.StateMachine.SendEvent(States.Chest53);
        }

        public void TitlePots_Chest54()
        {
            _titlePots.StateMachine.SendEvent(States.Chest54);
        }

        public void TitlePots_Chest55()
        {
            _titlePots.StateMachine.SendEvent(States.Chest55);
        }

        public void TitlePots_Chest56()
        {
            _titlePots.StateMachine.SendEvent(States.Chest56);
        }

        public void TitlePots_Chest57()
        {
            _titlePots.StateMachine.SendEvent(States.Chest57);
        }

        public void TitlePots_Chest58()
        {
            _titlePots.StateMachine.SendEvent(States.Chest58);
        }

        public void TitlePots_Chest59()
        {
            _titlePots.StateMachine.SendEvent(States.Chest59);
        }

        public void TitlePots_Chest9()
        {
            _titlePots.StateMachine.SendEvent(States.Chest9);
        }

        public void TitlePots_Chest60()
        {
            _titlePots.StateMachine.SendEvent(States.Chest60);
        }

        public void TitlePots_Chest61()
        {
            _titlePots.StateMachine.SendEvent(States.Chest61);
        }

        public void TitlePots_Chest62()
        {
            _titlePots.StateMachine.SendEvent(States.Chest62);
        }

        public void TitlePots_Chest63()
        {
            _titlePots.StateMachine.SendEvent(States.Chest63);
        }

        public void TitlePots_Chest64()
        {
            _titlePots.StateMachine.SendEvent(States.Chest64);
        }

        public void TitlePots_Chest65()
        {
            _titlePots.StateMachine.SendEvent(States.Chest65);
        }

        public void TitlePots_Chest66()
        {
            _titlePots.StateMachine.SendEvent(States.Chest66);
        }

        public void TitlePots_Chest67()
        {
            _titlePots.StateMachine.SendEvent(States.Chest67);
        }

        public void TitlePots_Chest68()
        {
            _titlePots.StateMachine.SendEvent(States.Chest68);
        }

        public void TitlePots_Chest69()
        {
            _titlePots.StateMachine.SendEvent(States.Chest69);
        }

        public void TitlePots_Chest70()
        {
            _titlePots.StateMachine.SendEvent(States.Chest70);
        }

        public void TitlePots_Chest71()
        {
            _titlePots.StateMachine.SendEvent(States.Chest71);
        }

        public void TitlePots_Chest72()
        {
            _titlePots.StateMachine.SendEvent(States.Chest72);
        }

        public void MoreItems_Default()
        {
            _moreItems.StateMachine.SendEvent(States.Default);
        }

        public void MoreItems_Show()
        {
            _moreItems.StateMachine.SendEvent(States.Show);
        }

        /// <summary>
        /// Walkthrough page events. ShowTutorial uses Page7Show, Page7Hide and Page8Hide.
        /// </summary>
        public void WalkthroughStates_Empty()
        {
            _walkthroughStates.StateMachine.SendEvent(States.Empty);
        }

        public void WalkthroughStates_Page7Show()
        {
            _walkthroughStates.StateMachine.SendEvent(States.Page7Show);
        }

        public void WalkthroughStates_Page7Hide()
        {
            _walkthroughStates.StateMachine.SendEvent(States.Page7Hide);
        }

        public void WalkthroughStates_Page8Show()
        {
            _walkthroughStates.StateMachine.SendEvent(States.Page8Show);
        }

        public void WalkthroughStates_Page8Hide()
        {
            _walkthroughStates.StateMachine.SendEvent(States.Page8Hide);
        }

        public void WalkthroughStates_Page9Show()
        {
            _walkthroughStates.StateMachine.SendEvent(States.Page9Show);
        }

        public void WalkthroughStates_Page9Hide()
        {
            _walkthroughStates.StateMachine.SendEvent(States.Page9Hide);
        }

        /// <summary>
        /// Star events. N1Stars to N5Stars hold the same strings that SetRareness builds for 1 to
        /// 5.
        /// </summary>
        public void Stars_HideStar()
        {
            _stars.StateMachine.SendEvent(States.HideStar);
        }

        public void Stars_1Stars()
        {
            _stars.StateMachine.SendEvent(States.N1Stars);
        }

        public void Stars_2Stars()
        {
            _stars.StateMachine.SendEvent(States.N2Stars);
        }

        public void Stars_3Stars()
        {
            _stars.StateMachine.SendEvent(States.N3Stars);
        }

        public void Stars_4Stars()
        {
            _stars.StateMachine.SendEvent(States.N4Stars);
        }

        public void Stars_5Stars()
        {
            _stars.StateMachine.SendEvent(States.N5Stars);
        }

        /// <summary>
        /// Indication group events. SetInitTutorialIndicationState reaches the group states by
        /// number instead of through these methods.
        /// </summary>
        public void IndicationStates_Empty()
        {
            _indicationStates.StateMachine.SendEvent(States.Empty);
        }

        public void IndicationStates_Group1()
        {
            _indicationStates.StateMachine.SendEvent(States.Group1);
        }

        public void IndicationStates_Group2()
        {
            _indicationStates.StateMachine.SendEvent(States.Group2);
        }

        public void IndicationStates_Group3()
        {
            _indicationStates.StateMachine.SendEvent(States.Group3);
        }

        public void IndicationStates_Group4()
        {
            _indicationStates.StateMachine.SendEvent(States.Group4);
        }

        public void IndicationStates_Group5()
        {
            _indicationStates.StateMachine.SendEvent(States.Group5);
        }

        public void IndicationStates_Group6()
        {
            _indicationStates.StateMachine.SendEvent(States.Group6);
        }

        public void IndicationStates_Group7()
        {
            _indicationStates.StateMachine.SendEvent(States.Group7);
        }

        public void IndicationStates_Group8()
        {
            _indicationStates.StateMachine.SendEvent(States.Group8);
        }

        public void IndicationStates_Group9()
        {
            _indicationStates.StateMachine.SendEvent(States.Group9);
        }

        public void IndicationStates_Group10()
        {
            _indicationStates.StateMachine.SendEvent(States.Group10);
        }

        public void IndicationStates_Group11()
        {
            _indicationStates.StateMachine.SendEvent(States.Group11);
        }

        public void IndicationStates_Group12()
        {
            _indicationStates.StateMachine.SendEvent(States.Group12);
        }

        public void IndicationStates_Group13()
        {
            _indicationStates.StateMachine.SendEvent(States.Group13);
        }

        public void IndicationStates_Multiplier()
        {
            _indicationStates.StateMachine.SendEvent(States.Multiplier);
        }

        public void IndicationStates_Steps()
        {
            _indicationStates.StateMachine.SendEvent(States.Steps);
        }

        public void NextBtn7_Up()
        {
            _nextBtn7.StateMachine.SendEvent(States.Up);
        }

        public void NextBtn8_Up()
        {
            _nextBtn8.StateMachine.SendEvent(States.Up);
        }

        public void SeeYourCollectionBtn_Up()
        {
            _seeYourCollectionBtn.StateMachine.SendEvent(States.Up);
        }

        /// <summary>
        /// Transition sound events. SwipeTableOnPageChanged sends sound_play on left and right page
        /// changes.
        /// </summary>
        public void TransitionSound_SoundStop()
        {
            _transitionSound.StateMachine.SendEvent(States.SoundStop);
        }

        public void TransitionSound_SoundPlay()
        {
            _transitionSound.StateMachine.SendEvent(States.SoundPlay);
        }
        /// <summary>
        /// Event and state ids for the scene's state machines; each value is the string passed to
        /// SendEvent. Renaming a constant leaves behaviour alone, but changing its value changes
        /// which scene state it reaches. The chestN, N_stars and groupN entries follow the same
        /// formats that SetChestType, SetRareness and SetInitTutorialIndicationState build.
        /// </summary>
        public static class States
        {
            public const string Up = "up";
            public const string Hide = "hide";
            public const string Show = "show";
            public const string Inactive = "inactive";
            public const string HideAnim = "hideAnim";
            public const string ShowAnim = "showAnim";
            public const string ItemLocation = "itemLocation";
            public const string StarsConvert = "starsConvert";
            public const string GoToGrounds = "goToGrounds";
            public const string CheckCollcection = "checkCollcection";
            public const string Off = "off";
            public const string On = "on";
            public const string Empty = "empty";
            public const string Middle = "middle";
            public const string Right = "right";
            public const string Phoenix = "phoenix";
            public const string Spin = "spin";
            public const string LevelUp = "levelUp";
            public const string Contest = "contest";
            public const string Purchase = "purchase";
            public const string Challenge = "challenge";
            public const string Rush = "rush";
            public const string Leprechaun = "leprechaun";
            public const string VideoAds = "videoAds";
            public const string Chest3 = "chest3";
            public const string Chest4 = "chest4";
            public const string Chest5 = "chest5";
            public const string Chest7 = "chest7";
            public const string Chest8 = "chest8";
            public const string Chest21 = "chest21";
            public const string Chest22 = "chest22";
            public const string Chest23 = "chest23";
            public const string Chest24 = "chest24";
            public const string Chest25 = "chest25";
            public const string Chest26 = "chest26";
            public const string Chest27 = "chest27";
            public const string Chest28 = "chest28";
            public const string Chest31 = "chest31";
            public const string Chest32 = "chest32";
            public const string Chest33 = "chest33";
            public const string Chest40 = "chest40";
            public const string Chest41 = "chest41";
            public const string Chest42 = "chest42";
            public const string Chest43 = "chest43";
            public const string Chest44 = "chest44";
            public const string Chest45 = "chest45";
            public const string Chest46 = "chest46";
            public const string Chest47 = "chest47";
            public const string Chest48 = "chest48";
            public const string Chest49 = "chest49";
            public const string Chest50 = "chest50";
            public const string Chest51 = "chest51";
            public const string Chest52 = "chest52";
            public const string Chest53 = "chest53";
            public const string Chest54 = "chest54";
            public const string Chest55 = "chest55";
            public const string Chest56 = "chest56";
            public const string Chest57 = "chest57";
            public const string Chest58 = "chest58";
            public const string Chest59 = "chest59";
            public const string Chest9 = "chest9";
            public const string Chest60 = "chest60";
            public const string Chest61 = "chest61";
            public const string Chest62 = "chest62";
            public const string Chest63 = "chest63";
            public const string Chest64 = "chest64";
            public const string Chest65 = "chest65";
            public const string Chest66 = "chest66";
            public const string Chest67 = "chest67";
            public const string Chest68 = "chest68";
            public const string Chest69 = "chest69";
            public const string Chest70 = "chest70";
            public const string Chest71 = "chest71";
            public const string Chest72 = "chest72";
            public const string Default = "default";
            public const string Page7Show = "page7Show";
            public const string Page7Hide = "page7Hide";
            public const string Page8Show = "page8Show";
            public const string Page8Hide = "page8Hide";
            public const string Page9Show = "page9Show";
            public const string Page9Hide = "page9Hide";
            public const string HideStar = "hideStar";
            public const string N1Stars = "1_stars";
            public const string N2Stars = "2_stars";
            public const string N3Stars = "3_stars";
            public const string N4Stars = "4_stars";
            public const string N5Stars = "5_stars";
            public const string Group1 = "group1";
            public const string Group2 = "group2";
            public const string Group3 = "group3";
            public const string Group4 = "group4";
            public const string Group5 = "group5";
            public const string Group6 = "group6";
            public const string Group7 = "group7";
            public const string Group8 = "group8";
            public const string Group9 = "group9";
            public const string Group10 = "group10";
            public const string Group11 = "group11";
            public const string Group12 = "group12";
            public const string Group13 = "group13";
            public const string Multiplier = "multiplier";
            public const string Steps = "steps";
            public const string SoundStop = "sound_stop";
            public const string SoundPlay = "sound_play";
        }    
        /// <summary>
        /// Resolves every node by id, with each lookup searching inside a node found by an earlier
        /// line. A lookup therefore has to stay below the line that finds its parent.
        /// base.InitializeComponents runs last, after every field here is set.
        /// </summary>
        protected override void InitializeComponents()
		{
        	_scenePotPopup = _sceneObject.FindById<ProjectionBoundsNode>("scenePotPopup");
			_popups = _scenePotPopup.FindById<LinearLayoutGroupNode>("popups");
			_popupsStates = _popups.FindById<BoundsLayoutElementNode>("popupsStates");
			// The inner popupsStates node has the same id as its parent and is found by searching
			// inside _popupsStates. Field names for repeated ids join the parent field name and
			// the child id in the same way.
			_popupsStatespopupsStates = _popupsStates.FindById<ControlNode>("popupsStates");
			// transitionSound hangs off the outer popupsStates node, not the inner one that holds
			// the other controls.
			_transitionSound = _popupsStates.FindById<ControlNode>("transitionSound");
			_closeBtn = _popupsStatespopupsStates.FindById<ButtonNode>("CloseBtn");
			_potHolder = _popupsStatespopupsStates.FindById<ContainerNode>("potHolder");
			_itemsMask = _popupsStatespopupsStates.FindById<ContainerNode>("itemsMask");
			_arrowRightContainer = _popupsStatespopupsStates.FindById<ControlNode>("arrowRightContainer");
			_arrowLeftContainer = _popupsStatespopupsStates.FindById<ControlNode>("arrowLeftContainer");
			_buttonsStates = _popupsStatespopupsStates.FindById<ControlNode>("buttonsStates");
			_sparesAnimationStates = _popupsStatespopupsStates.FindById<ControlNode>("sparesAnimationStates");
			_sparesStarAnimation = _popupsStatespopupsStates.FindById<ControlNode>("sparesStarAnimation");
			_chestIndicatorStates = _popupsStatespopupsStates.FindById<ControlNode>("chestIndicatorStates");
			_titlePots = _popupsStatespopupsStates.FindById<ControlNode>("titlePots");
			_moreItems = _popupsStatespopupsStates.FindById<ControlNode>("moreItems");
			_walkthroughStates = _popupsStatespopupsStates.FindById<ControlNode>("walkthroughStates");
			_itemsPagePlaceholder = _itemsMask.FindById<ContainerNode>("itemsPagePlaceholder");
			_convertItemLocationBtn = _buttonsStates.FindById<ButtonNode>("convertItemLocationBtn");
			_itemLocationBtn = _buttonsStates.FindById<ButtonNode>("itemLocationBtn");
			_sparesTxt = _buttonsStates.FindById<ContainerNode>("sparesTxt");
			_starsConvertBtn = _buttonsStates.FindById<ButtonNode>("starsConvertBtn");
			_goToGroundsBtn = _buttonsStates.FindById<ButtonNode>("goToGroundsBtn");
			_checkYourCollectionBtn = _buttonsStates.FindById<ButtonNode>("checkYourCollectionBtn");
			_chestButtonIndicatorStates = _buttonsStates.FindById<ControlNode>("chestButtonIndicatorStates");
			_animationHolder = _sparesAnimationStates.FindById<ContainerNode>("animationHolder");
			_titleChestField = _titlePots.FindById<BitmapTextNode>("titleChestField");
			_fakeBtn = _walkthroughStates.FindById<WidgetNode>("fakeBtn");
			_bgStates = _walkthroughStates.FindById<SpriteNode>("bgStates");
			_itemImageBounds = _walkthroughStates.FindById<ContainerNode>("itemImageBounds");
			_stars = _walkthroughStates.FindById<ControlNode>("stars");
			_indicationStates = _walkthroughStates.FindById<ControlNode>("indicationStates");
			_nextBtn7 = _walkthroughStates.FindById<ButtonNode>("nextBtn7");
			_nextBtn8 = _walkthroughStates.FindById<ButtonNode>("nextBtn8");
			_seeYourCollectionBtn = _walkthroughStates.FindById<ButtonNode>("seeYourCollectionBtn");
			// Both arrow buttons have the id "arrow"; searching inside each container tells them
			// apart.
			_arrowRightContainerarrow = _arrowRightContainer.FindById<ButtonNode>("arrow");
			_arrowLeftContainerarrow = _arrowLeftContainer.FindById<ButtonNode>("arrow");
			_moreItemsitemsTxt = _moreItems.FindById<BitmapTextNode>("itemsTxt");
			_walkthroughStatesitemsTxt = _walkthroughStates.FindById<ContainerNode>("itemsTxt");
			_arrowAnimation = _arrowRightContainerarrow.FindById<ControlNode>("arrowAnimation");
			_convertBtnWithTooltip = _convertItemLocationBtn.FindById<ContainerNode>("convertBtnWithTooltip");
			_chestIndicatorHolder = _chestButtonIndicatorStates.FindById<ContainerNode>("chestIndicatorHolder");
			_itemsName = _walkthroughStatesitemsTxt.FindById<MultilineBitmapTextNode>("itemsName");
			_multiplierValue = _indicationStates.FindById<MultilineBitmapTextNode>("multiplierValue");
			_stepsValue = _indicationStates.FindById<MultilineBitmapTextNode>("stepsValue");
			// sparesTxt appears at several depths. Each balance label is found by searching inside
			// its own button or container, which lets SetButtonState pick among them.
			_sparesTxtsparesTxt = _sparesTxt.FindById<BitmapTextNode>("sparesTxt");
			_starsConvertBtnsparesTxt = _starsConvertBtn.FindById<ContainerNode>("sparesTxt");
			_checkYourCollectionBtnsparesTxt = _checkYourCollectionBtn.FindById<ContainerNode>("sparesTxt");
			_seeYourCollectionBtnsparesTxt = _seeYourCollectionBtn.FindById<ContainerNode>("sparesTxt");
			// convertHolder sits two levels inside the convert button and is what TooltipHolder
			// returns.
			_convertHolder = _convertBtnWithTooltip.FindById<ContainerNode>("convertHolder");
			_starsConvertBtnsparesTxtsparesTxt = _starsConvertBtnsparesTxt.FindById<BitmapTextNode>("sparesTxt");
			_checkYourCollectionBtnsparesTxtsparesTxt = _checkYourCollectionBtnsparesTxt.FindById<BitmapTextNode>("sparesTxt");
			_seeYourCollectionBtnsparesTxtsparesTxt = _seeYourCollectionBtnsparesTxt.FindById<BitmapTextNode>("sparesTxt");
			base.InitializeComponents();		
		}
		            
		/// <summary>
		/// The balance label currently in use, pointing at one of three text nodes. Only
		/// SetButtonState and SetDefaultButtonState assign it, and it stays null before that.
		/// </summary>
		private BitmapTextNode _currentSparesBalanceText;

		/// <summary>
		/// Root projection node. InitSummaryScroll sizes the summary table from its BoundingRect.
		/// </summary>
		protected ProjectionBoundsNode _scenePotPopup;
		protected LinearLayoutGroupNode _popups;

		protected BoundsLayoutElementNode _popupsStates;

		/// <summary>
		/// Control node that parents most of the popup's controls, found under the outer node with
		/// the same id.
		/// </summary>
		protected ControlNode _popupsStatespopupsStates;

		protected ControlNode _transitionSound;

		protected ButtonNode _closeBtn;

		protected ContainerNode _potHolder;

		protected ContainerNode _itemsMask;

		protected ControlNode _arrowRightContainer;

		protected ControlNode _arrowLeftContainer;

		/// <summary>
		/// Layout switcher and parent of the convert, item-location, stars-convert, go-to-grounds
		/// and check-your-collection buttons, the sparesTxt container and the chest button
		/// indicator.
		/// </summary>
		protected ControlNode _buttonsStates;

		protected ControlNode _sparesAnimationStates;

		protected ControlNode _sparesStarAnimation;

		protected ControlNode _chestIndicatorStates;

		/// <summary>
		/// titlePots both holds the title text field and receives the chestN events.
		/// </summary>
		protected ControlNode _titlePots;

		protected ControlNode _moreItems;

		protected ControlNode _walkthroughStates;

		/// <summary>
		/// Target container for the summary table built in InitSummaryScroll.
		/// </summary>
		protected ContainerNode _itemsPagePlaceholder;

		protected ButtonNode _convertItemLocationBtn;

		protected ButtonNode _itemLocationBtn;

		protected ContainerNode _sparesTxt;

		protected ButtonNode _starsConvertBtn;

		protected ButtonNode _goToGroundsBtn;

		protected ButtonNode _checkYourCollectionBtn;

		protected ControlNode _chestButtonIndicatorStates;

		protected ContainerNode _animationHolder;

		protected BitmapTextNode _titleChestField;

		/// <summary>
		/// Walkthrough widget that only gets AcceptAllTouchEvent in InitializeButtons.
		/// </summary>
		protected WidgetNode _fakeBtn;

		protected SpriteNode _bgStates;

		protected ContainerNode _itemImageBounds;

		protected ControlNode _stars;

		protected ControlNode _indicationStates;

		protected ButtonNode _nextBtn7;

		protected ButtonNode _nextBtn8;

		protected ButtonNode _seeYourCollectionBtn;

		/// <summary>
		/// Arrow buttons inside the two arrow containers. InitSummaryScroll subscribes them to
		/// paging, and the Enable/Disable overrides set their up or inactive state.
		/// </summary>
		protected ButtonNode _arrowRightContainerarrow;

		protected ButtonNode _arrowLeftContainerarrow;

		protected BitmapTextNode _moreItemsitemsTxt;

		protected ContainerNode _walkthroughStatesitemsTxt;

		/// <summary>
		/// arrowAnimation is a child of the right arrow button and is driven by ArrowAnimationShow.
		/// </summary>
		protected ControlNode _arrowAnimation;

		protected ContainerNode _convertBtnWithTooltip;

		/// <summary>
		/// Receives the chest benefit icon from SetupAvailableStarConverterChest.
		/// </summary>
		protected ContainerNode _chestIndicatorHolder;

		protected MultilineBitmapTextNode _itemsName;

		protected MultilineBitmapTextNode _multiplierValue;

		protected MultilineBitmapTextNode _stepsValue;

		/// <summary>
		/// Balance label used by the ConvertAvailable, ConvertDisable and ConvertDisableWithTooltip
		/// layouts.
		/// </summary>
		protected BitmapTextNode _sparesTxtsparesTxt;

		protected ContainerNode _starsConvertBtnsparesTxt;

		protected ContainerNode _checkYourCollectionBtnsparesTxt;

		protected ContainerNode _seeYourCollectionBtnsparesTxt;

		/// <summary>
		/// Returned by TooltipHolder.
		/// </summary>
		protected ContainerNode _convertHolder;

		/// <summary>
		/// Balance label inside the stars-convert button, selected by the ConvertForced case.
		/// </summary>
		protected BitmapTextNode _starsConvertBtnsparesTxtsparesTxt;

		/// <summary>
		/// Balance label inside the check-your-collection button, selected by
		/// SetDefaultButtonState.
		/// </summary>
		protected BitmapTextNode _checkYourCollectionBtnsparesTxtsparesTxt;

		protected BitmapTextNode _seeYourCollectionBtnsparesTxtsparesTxt;
	}
}
