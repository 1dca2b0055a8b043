/*
 * Drives a chest popup whose scene nodes are looked up by id in InitializeComponents and kept in
 * fields, which must happen before any other member that touches those fields. BaseAlbumPotPopup
 * calls the overrides here to reach holder nodes, to switch the paging arrows on and off, and to
 * fill in titles, counts and balances. SetButtonState picks the bottom button panel for the
 * chest's ChestType, subscribes buttons that close the popup with a ChestCloseResult, and chooses
 * which of three text nodes shows the spare-star balance. Most other members send one fixed event
 * name to one node's state machine, so the scene decides what each state looks like.
 */
namespace ZALVETIA.Common.UI.UserInterface.FourKingdoms.ChestPopup
{
    using System;
    using System.Threading.Tasks;
    using ZALVETIA.Common.UI.Model.Collectibles.Models;
    using ZALVETIA.Common.UI.UserInterface.BenefitIcons.Factory;
    using ZALVETIA.Common.UI.UserInterface.CollectiblesCommon.ChestPopup;
    using ZALVETIA.Common.UI.UserInterface.CollectiblesCommon;
    using ZALVETIA.Common.UserInterface.Collectibles.Chest;
    using ZALVETIA.Common.UserInterface.Popups.Buy.Coins;
    using ZALVETIA.Common.UserInterface.Widgets.SwipeTable;
    using ZALVETIA.Common.UserInterface.Widgets;
    using Evtero.Components;
    using Evtero.Events;
    using Evtero.Ext;
    using Evtero.Fsm;
    using Evtero.Scene.V3.Layout;
    using Evtero.Scene.V3.Widgets;
    using Evtero.Scene.V3;
    using Evtero.Utils;
    using Slots.Common.API.Model.Collectibles;
    using Slots.Common.Screen;
    using Slots.Common.Scene.Resources;

    /// <summary>
    /// Binds the class to the scene object at this path. Every node field except
    /// _currentSparesBalanceText is filled from that scene's tree by InitializeComponents.
    /// </summary>
    [SceneResource("FourKingdoms/PotPopup/scene.object")]
    public class FourKingdomsChestPopup : BaseAlbumPotPopup, ITooltipablePopup 
    {
        /// <summary>
        /// Not looked up in the scene. It points at one of three balance text nodes: the
        /// stars-convert button's, the check-collection button's, or the sparesTxt container's.
        /// SetButtonState or SetDefaultButtonState picks it, and it stays null until one of their
        /// cases runs. SetStarBalance and GetSparesBalanceText both go through it, so they rely on
        /// that choice having been made first.
        /// </summary>
        private BitmapTextNode _currentSparesBalanceText;
        protected ProjectionBoundsNode _scenePotPopup;
        protected LinearLayoutGroupNode _popups;
        protected BoundsLayoutElementNode _popupsStates;
        /// <summary>
        /// Holds the ControlNode with id "popupsStates" that sits inside the layout element of the
        /// same id. Fields whose names join a parent field name and a child id, like this one, tell
        /// apart nodes that share an id under different parents.
        /// </summary>
        protected ControlNode _popupsStatespopupsStates;
        protected ControlNode _transitionSound;
        protected ControlNode _chestIndicatorStates;
        protected ControlNode _titlePots;
        protected ControlNode _moreItems;
        protected ButtonNode _closeBtn;
        protected ControlNode _arrowRightContainer;
        protected ControlNode _arrowLeftContainer;
        protected ContainerNode _potHolder;
        protected RasterizerNode _itemsMask;
        protected ControlNode _buttonsStates;
        protected ControlNode _sparesAnimationStates;
        protected ControlNode _sparesStarAnimation;
        protected ControlNode _walkthroughStates;
        protected BitmapTextNode _titleChestField;
        protected ContainerNode _itemsPagePlaceholder;
        protected ButtonNode _convertItemLocationBtn;
        protected ButtonNode _itemLocationBtn;
        protected ContainerNode _sparesTxt;
        protected ButtonNode _starsConvertBtn;
        protected ButtonNode _goToGroundsBtn;
        protected ButtonNode _checkYourCollectionBtn;
        protected ControlNode _chestButtonIndicatorStates;
        protected ContainerNode _animationHolder;
        /// <summary>
        /// Receives AcceptAllTouchEvent in InitializeButtons. The node is looked up inside the
        /// walkthrough states subtree.
        /// </summary>
        protected WidgetNode _fakeBtn;
        protected RenderStatesNode _itemImageBounds;
        protected ControlNode _stars;
        protected ControlNode _indicationStates;
        protected ButtonNode _nextBtn7;
        protected ButtonNode _nextBtn8;
        protected ButtonNode _seeYourCollectionBtn;
        protected BitmapTextNode _moreItemsitemsTxt;
        protected RenderStatesNode _walkthroughStatesitemsTxt;
        protected ButtonNode _arrowRightContainerarrow;
        protected ButtonNode _arrowLeftContainerarrow;
        protected ControlNode _arrowRightContainerarrowAnimation;
        protected ControlNode _arrowLeftContainerarrowAnimation;
        protected ContainerNode _convertBtnWithTooltip;
        protected ContainerNode _chestIndicatorHolder;
        protected MultilineBitmapTextNode _itemsName;
        protected MultilineBitmapTextNode _multiplierValue;
        protected MultilineBitmapTextNode _stepsValue;
        /// <summary>
        /// Holds the balance text used for the ConvertAvailable, ConvertDisable and
        /// ConvertDisableWithTooltip button layouts.
        /// </summary>
        protected BitmapTextNode _sparesTxtsparesTxt;
        protected ContainerNode _starsConvertBtnsparesTxt;
        protected ContainerNode _checkYourCollectionBtnsparesTxt;
        protected ContainerNode _seeYourCollectionBtnsparesTxt;
        protected ContainerNode _convertHolder;
        /// <summary>
        /// Holds the balance text used when the chest is ConvertForced.
        /// </summary>
        protected BitmapTextNode _starsConvertBtnsparesTxtsparesTxt;
        /// <summary>
        /// Holds the balance text used by the default check-collection layout.
        /// </summary>
        protected BitmapTextNode _checkYourCollectionBtnsparesTxtsparesTxt;
        /// <summary>
        /// Filled in InitializeComponents but never chosen as the balance text by SetButtonState or
        /// SetDefaultButtonState.
        /// </summary>
        protected BitmapTextNode _seeYourCollectionBtnsparesTxtsparesTxt;
        /// <summary>
        /// Lists the event names sent to the scene's state machines. The methods in this class pass
        /// string literals with the same values instead of these constants, so renaming a state in
        /// the scene means changing both places.
        /// </summary>
        public static class States
        {
            public const string Empty = "empty";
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
            public const string Default = "default";
            public const string Show = "show";
            public const string Up = "up";
            public const string Hide = "hide";
            public const string Inactive = "inactive";
            public const string HideAnim = "hideAnim";
            public const string ShowAnim = "showAnim";
            public const string ItemLocation = "itemLocation";
            public const string StarsConvert = "starsConvert";
            public const string GoToGrounds = "goToGrounds";
            public const string CheckCollcection = "checkCollcection";
            public const string Off = "off";
            public const string On = "on";
            public const string Middle = "middle";
            public const string Right = "right";
            public const string Phoenix = "phoenix";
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
            public const string Multiplier = "multiplier";
            public const string Steps = "steps";
            public const string SoundStop = "sound_stop";
            public const string SoundPlay = "sound_play";
        }
        /// <summary>
        /// Satisfies ITooltipablePopup by exposing the holder nested under convertBtnWithTooltip
        /// inside the convert button, so a tooltip placed there is attached to the convert button.
        /// Returns null until InitializeComponents has run.
        /// </summary>
        public ContainerNode TooltipHolder { get { return _convertHolder; } }

        
        /// <summary>
        /// Only forwards its dependencies to the base class. No node fields are set here; they stay
        /// null until InitializeComponents runs.
        /// </summary>
        public FourKingdomsChestPopup(
            ContainerNode node,
            ScreenManager screenManager,
            CollectibleChestPageFactory pageFactory,
            IBenefitIconsUiControlFactory benefitIconsUiControlFactory)
            : base(
                node,
                screenManager,
                pageFactory,
                benefitIconsUiControlFactory)
        {
        }

        /// <summary>
        /// Only the go-to-grounds button is wired here. It closes the popup with OpenMiniGame.
        /// SetPhoenixState is what shows the panel holding this button. The other buttons are wired
        /// later by SetButtonState, ShowTutorial and InitSummaryScroll, depending on the chest.
        /// </summary>
        protected override void InitializeButtons()
        {
            _goToGroundsBtn.Clicked += () => Close(new ChestCloseResult { CloseAction = ChestCloseAction.OpenMiniGame });
            _fakeBtn.AcceptAllTouchEvent();
        }

        /// <summary>
        /// Hands the base class the scene container it uses as the pot holder.
        /// </summary>
        protected override ContainerNode GetPotHolder()
        {
            return _potHolder;
        }

        /// <summary>
        /// Returns the walkthrough's item image bounds node, typed as a ContainerNode for the base
        /// class.
        /// </summary>
        protected override ContainerNode GetItemImageBounds()
        {
            return _itemImageBounds;
        }

        /// <summary>
        /// Returns the container inside the spares animation states that the base class uses as its
        /// animation holder.
        /// </summary>
        protected override ContainerNode GetAnimationHolder()
        {
            return _animationHolder;
        }

        /// <summary>
        /// Returns whichever balance text SetButtonState last chose. It is null if no handled chest
        /// type has been set yet.
        /// </summary>
        protected override BitmapTextNode GetSparesBalanceText()
        {
            return _currentSparesBalanceText;
        }

        /// <summary>
        /// The base class turns the next control on and off through these four overrides. Each one
        /// maps to the "up" or "inactive" state of the matching arrow button, so the arrow stays
        /// visible and only its look changes.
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
        /// Plays the transition sound for page moves in either direction. The switch has no
        /// default, so any other direction value plays nothing.
        /// </summary>
        protected override void SwipeTableOnPageChanged(
            PageChangedDirection direction)
        {
            switch (direction)
            {
                case PageChangedDirection.Next:
                case PageChangedDirection.Previous:
                    {
                        TransitionSound_SoundPlay();
                        break;
                    }
            }
        }


        /// <summary>
        /// Only reveals both arrow containers. Whether each arrow looks usable is set separately
        /// through the Enable and Disable overrides above.
        /// </summary>
        public override void ShowSummaryArrows()
        {
            ArrowLeftContainer_Show();
            ArrowRightContainer_Show();
        }

        /// <summary>
        /// Uses plain int.ToString, so the count shows without grouping, for example 1500 as
        /// "1500". SetStarBalance uses a different formatter.
        /// </summary>
        public override void SetCardsCount(int value)
        {
            _moreItemsitemsTxt.TextRenderer.Text = value.ToString();
        }

        /// <summary>
        /// Writes into the text node found under titlePots. The chest's title art is chosen
        /// separately by SetChestType.
        /// </summary>
        public override void SetChestTitle(string name)
        {
            _titleChestField.TextRenderer.Text = name;
        }

        public override void SetWalkthoughtItemName(string name)
        {
            _itemsName.TextRenderer.Text = name;
        }

        /// <summary>
        /// Marks the pot as a tutorial pot in the base field, then opens walkthrough page 7. The
        /// next buttons only send hide events for pages 7 and 8, and see-your-collection closes the
        /// popup. Each call adds these handlers again, because none are removed here.
        /// </summary>
        public override void ShowTutorial()
        {
            _isTutorialPot = true;
            WalkthroughStates_Page7Show();
            _nextBtn7.Clicked += WalkthroughStates_Page7Hide;
            _nextBtn8.Clicked += WalkthroughStates_Page8Hide;
            _seeYourCollectionBtn.Clicked += Close;
        }

        /// <summary>
        /// Routes the two arrow buttons to the base class's next and previous clicks. Builds a
        /// rewind-one navigation behaviour for summaryPageCount pages, wrapped in a behaviour
        /// aggregator. Creates the swipe table sized to the scene popup's bounding rectangle,
        /// placed in itemsPagePlaceholder. Arrow handlers are added, not replaced, so a second call
        /// subscribes them twice.
        /// </summary>
        public override void InitSummaryScroll(int summaryPageCount)
        {
            _arrowRightContainerarrow.Clicked += ClickNextButton;
            _arrowLeftContainerarrow.Clicked += ClickPreviousButton;
            var rewindOneBehavior = new RewindOneNavigationBehavior(this, summaryPageCount);
            var behaviorAggregator = new ScrollControlsBehaviorAggregator(rewindOneBehavior);
            CreateTable<object, AlbumPotSummaryUiControl>(
                behaviorAggregator,
                _scenePotPopup.BoundingRect.ToSize(),
                _itemsPagePlaceholder,
                summaryPageCount);
        }

        /// <summary>
        /// Writes to whichever text node SetButtonState chose, so SetButtonState with a handled
        /// ChestType must run first. Otherwise the field is still null.
        /// </summary>
        public override void SetStarBalance(int starBalance)
        {
            _currentSparesBalanceText.TextRenderer.Text = starBalance.ToCommaSeparatedString();
        }

        /// <summary>
        /// Each ChestType case decides three things: which bottom buttons close the popup and with
        /// what action, and which text node later shows the balance. Only CheckCollection and
        /// ConvertForced change the buttons panel state; the other cases leave it as the scene had
        /// it. ConvertDisable greys the convert button but still lets it open the star converter.
        /// ConvertDisableWithTooltip greys it and attaches no close handler, leaving its click to
        /// SubscribeShowTooltip. Any ChestType without a case changes nothing.
        /// </summary>
        public override void SetButtonState(ChestStarConverterInfo chestStarConverterInfo, ChestType chestState)
        {
            switch (chestState)
            {
                case ChestType.CheckCollection:
                    SetDefaultButtonState();
                    break;
                case ChestType.ConvertForced:
                    // Switches to the stars-convert panel and hides the close button. The only way
                    // out is then the convert button, which opens the album star converter.
                    ButtonsStates_StarsConvert();
                    DisableCloseButton();
                    // Starts the chest indicator setup without waiting for it. The method is async
                    // void, so the lines below run before the chest icon has been added.
                    SetupAvailableStarConverterChest(chestStarConverterInfo.StarConverterChestType);
                    _starsConvertBtn.Clicked += () => Close(new ChestCloseResult { CloseAction = ChestCloseAction.OpenAlbumStarConverter });
                    _currentSparesBalanceText = _starsConvertBtnsparesTxtsparesTxt;
                    break;
                case ChestType.ConvertAvailable:
                    SetupAvailableStarConverterChest(chestStarConverterInfo.StarConverterChestType);
                    _convertItemLocationBtn.Clicked += () => Close(new ChestCloseResult { CloseAction = ChestCloseAction.OpenAlbumStarConverter });
                    _itemLocationBtn.Clicked += () => Close(new ChestCloseResult { CloseAction = ChestCloseAction.OpenItemLocation });
                    _currentSparesBalanceText = _sparesTxtsparesTxt;
                    break;
                case ChestType.ConvertDisable:
                    ConvertItemLocationBtn_Inactive();
                    _convertItemLocationBtn.Clicked += () => Close(new ChestCloseResult { CloseAction = ChestCloseAction.OpenAlbumStarConverter });
                    _itemLocationBtn.Clicked += () => Close(new ChestCloseResult { CloseAction = ChestCloseAction.OpenItemLocation });
                    _currentSparesBalanceText = _sparesTxtsparesTxt;
                    break;
                case ChestType.ConvertDisableWithTooltip:
                    ConvertItemLocationBtn_Inactive();
                    _itemLocationBtn.Clicked += () => Close(new ChestCloseResult { CloseAction = ChestCloseAction.OpenItemLocation });
                    _currentSparesBalanceText = _sparesTxtsparesTxt;
                    break;
            }
        }

        /// <summary>
        /// The fallback layout for CheckCollection. It shows the check-collection panel, routes the
        /// balance to that button's text, and makes the button simply close the popup.
        /// </summary>
        private void SetDefaultButtonState()
        {
            ButtonsStates_CheckCollcection();
            _currentSparesBalanceText = _checkYourCollectionBtnsparesTxtsparesTxt;
            _checkYourCollectionBtn.Clicked += Close;
        }

        /// <summary>
        /// Adds an async handler to the convert button that awaits the supplied tooltip task on
        /// every click. With ConvertDisableWithTooltip this is the convert button's only handler
        /// from this class. With ConvertAvailable or ConvertDisable it runs alongside the close
        /// handler that SetButtonState attached.
        /// </summary>
        public void SubscribeShowTooltip(Func<Task> showAsync)
        {
            _convertItemLocationBtn.Clicked += async () =>
            {
                await showAsync();
            };
        }
        
        /// <summary>
        /// An id of 0 leaves the indicator untouched and adds no icon. Any other id turns the
        /// indicator on at once, then awaits the benefit icon factory for a chest icon of that id
        /// at default size and adds it to the holder. Because it is async void, callers cannot
        /// await it, and an exception from the factory is not returned to them. A second call adds
        /// a second icon.
        /// </summary>
        private async void SetupAvailableStarConverterChest(int starConverterChestTypeId)
        {
            if (starConverterChestTypeId != 0)
            {
                ChestButtonIndicatorStates_On();
                var chest = await BenefitIconsUiControlFactory.GetBenefitIconUiControl(BenefitIconType.Chest,
                    starConverterChestTypeId, BenefitIconUiControlSize.Default);
                _chestIndicatorHolder.AddChild(chest);
            }
        }

        /// <summary>
        /// Builds the event name from the number, for example 44 becomes "chest44". It sends that
        /// name only if titlePots' state machine has a state with exactly that id. For example, 6
        /// gives "chest6", and if the scene has no such state, "chest21" is sent instead.
        /// </summary>
        public override void SetChestType(int chestType)
        {
            if (_titlePots.StateMachine.FindStateById($"chest{chestType}") != null)
                _titlePots.StateMachine.SendEvent($"chest{chestType}");
            else
                _titlePots.StateMachine.SendEvent($"chest21");
        }

        public override void SetInitTutorialIndicationState(int groupState)
        {
            // Unlike the fixed IndicationStates senders below, this wraps the name in a
            // ParamEvent<string> and does no existence check. For example, 3 sends "group3", and
            // 13 sends "group13" whether or not the scene defines it.
            _indicationStates.StateMachine.SendEvent(new ParamEvent<string>($"group{groupState}"));
        }

        public override void SetRareness(int starCount)
        {
            // Builds names such as "3_stars" from the count, with no range check. For example, 0
            // gives "0_stars", which is not among the States constants; hiding the stars uses the
            // separate "hideStar" event.
            _stars.StateMachine.SendEvent(new ParamEvent<string>($"{starCount}_stars"));
        }

        /// <summary>
        /// Maps the trigger that produced the pot to an indicator state. BrandNewQuests shows the
        /// challenge state, SpecialEvent and Rush share the rush state, and any trigger without a
        /// case falls to the empty state.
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
                case CollectiblesTriggerType.BrandNewQuests:
                    ChestIndicatorStates_Challenge();
                    break;
                case CollectiblesTriggerType.Purchase:
                    ChestIndicatorStates_Purchase();
                    break;
                case CollectiblesTriggerType.Contest:
                    ChestIndicatorStates_Contest();
                    break;
                case CollectiblesTriggerType.SpecialEvent:
                case CollectiblesTriggerType.Rush:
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
        }

        /// <summary>
        /// Shows the go-to-grounds panel, whose button InitializeButtons already wired to close
        /// with OpenMiniGame.
        /// </summary>
        public override void SetPhoenixState()
        {
            ButtonsStates_GoToGrounds();
        }

        /// <summary>
        /// Hides the button node itself instead of sending it a state event. SetButtonState calls
        /// it for ConvertForced, where the convert button becomes the only exit.
        /// </summary>
        public override void DisableCloseButton()
        {
            _closeBtn.Hidden = true;
        }

        /// <summary>
        /// This method and the ones below each send a single fixed event name to one node's state
        /// machine. Each name matches a constant in States. SetPotSource, SetButtonState and the
        /// other overrides above are built from them.
        /// </summary>
        public void ChestIndicatorStates_Empty()
        {
            _chestIndicatorStates.StateMachine.SendEvent("empty");
        }

        public void ChestIndicatorStates_Spin()
        {
            _chestIndicatorStates.StateMachine.SendEvent("spin");
        }

        public void ChestIndicatorStates_LevelUp()
        {
            _chestIndicatorStates.StateMachine.SendEvent("levelUp");
        }

        public void ChestIndicatorStates_Contest()
        {
            _chestIndicatorStates.StateMachine.SendEvent("contest");
        }

        public void ChestIndicatorStates_Purchase()
        {
            _chestIndicatorStates.StateMachine.SendEvent("purchase");
        }

        public void ChestIndicatorStates_Challenge()
        {
            _chestIndicatorStates.StateMachine.SendEvent("challenge");
        }

        public void ChestIndicatorStates_Rush()
        {
            _chestIndicatorStates.StateMachine.SendEvent("rush");
        }

        public void ChestIndicatorStates_Leprechaun()
        {
            _chestIndicatorStates.StateMachine.SendEvent("leprechaun");
        }

        public void ChestIndicatorStates_VideoAds()
        {
            _chestIndicatorStates.StateMachine.SendEvent("videoAds");
        }

        /// <summary>
        /// These fixed title senders skip the existence check that SetChestType makes, so the named
        /// state must exist in the scene.
        /// </summary>
        public void TitlePots_Chest3()
        {
            _titlePots.StateMachine.SendEvent("chest3");
        }

        public void TitlePots_Chest4()
        {
            _titlePots.StateMachine.SendEvent("chest4");
        }

        public void TitlePots_Chest5()
        {
            _titlePots.StateMachine.SendEvent("chest5");
        }

        public void TitlePots_Chest7()
        {
            _titlePots.StateMachine.SendEvent("chest7");
        }

        public void TitlePots_Chest8()
        {
            _titlePots.StateMachine.SendEvent("chest8");
        }

        public void TitlePots_Chest21()
        {
            _titlePots.StateMachine.SendEvent("chest21");
        }

        public void TitlePots_Chest22()
        {
            _titlePots.StateMachine.SendEvent("chest22");
        }

        public void TitlePots_Chest23()
        {
            _titlePots.StateMachine.SendEvent("chest23");
        }

        public void TitlePots_Chest24()
        {
            _titlePots.StateMachine.SendEvent("chest24");
        }

        public void TitlePots_Chest25()
        {
            _titlePots.StateMachine.SendEvent("chest25");
        }

        public void TitlePots_Chest26()
        {
            _titlePots.StateMachine.SendEvent("chest26");
        }

        public void TitlePots_Chest27()
        {
            _titlePots.StateMachine.SendEvent("chest27");
        }

        public void TitlePots_Chest28()
        {
            _titlePots.StateMachine.SendEvent("chest28");
        }

        public void TitlePots_Chest31()
        {
            _titlePots.StateMachine.SendEvent("chest31");
        }

        public void TitlePots_Chest32()
        {
            _titlePots.StateMachine.SendEvent("chest32");
        }

        public void TitlePots_Chest33()
        {
            _titlePots.StateMachine.SendEvent("chest33");
        }

        public void TitlePots_Chest40()
        {
            _titlePots.StateMachine.SendEvent("chest40");
        }

        public void TitlePots_Chest41()
        {
            _titlePots.StateMachine.SendEvent("chest41");
        }

        public void TitlePots_Chest42()
        {
            _titlePots.StateMachine.SendEvent("chest42");
        }

        public void TitlePots_Chest43()
        {
            _titlePots.StateMachine.SendEvent("chest43");
        }

        public void TitlePots_Chest44()
        {
            _titlePots.StateMachine.SendEvent("chest44");
        }

        public void TitlePots_Chest45()
        {
            _titlePots.StateMachine.SendEvent("chest45");
        }

        public void TitlePots_Chest46()
        {
            _titlePots.StateMachine.SendEvent("chest46");
        }

        public void TitlePots_Chest47()
        {
            _titlePots.StateMachine.SendEvent("chest47");
        }

        public void TitlePots_Chest48()
        {
            _titlePots.StateMachine.SendEvent("chest48");
        }

        public void TitlePots_Chest49()
        {
            _titlePots.StateMachine.SendEvent("chest49");
        }

        public void TitlePots_Chest50()
        {
            _titlePots.StateMachine.SendEvent("chest50");
        }

        public void TitlePots_Chest51()
        {
            _titlePots.StateMachine.SendEvent("chest51");
        }

        public void TitlePots_Chest52()
        {
            _titlePots.StateMachine.SendEvent("chest52");
        }

        public void TitlePots_Chest53()
        {
            _titlePots.StateMachine.SendEvent("chest53");
        }

        public void TitlePots_Chest54()
        {
            _titlePots.StateMachine.SendEvent("chest54");
        }

        public void TitlePots_Chest55()
        {
            _titlePots.StateMachine.SendEvent("chest55");
        }

        public void TitlePots_Chest56()
        {
            _titlePots.StateMachine.SendEvent("chest56");
        }

        public void TitlePots_Chest57()
        {
            _titlePots.StateMachine.SendEvent("chest57");
        }

        public void TitlePots_Chest58()
        {
            _titlePots.StateMachine.SendEvent("chest58");
        }

        public void TitlePots_Chest59()
        {
            _titlePots.StateMachine.SendEvent("chest59");
        }

        public void MoreItems_Default()
        {
            _moreItems.StateMachine.SendEvent("default");
        }

        public void MoreItems_Show()
        {
            _moreItems.StateMachine.SendEvent("show");
        }

        public void CloseBtn_Up()
        {
            _closeBtn.StateMachine.SendEvent("up");
        }

        public void ArrowRightContainer_Hide()
        {
            _arrowRightContainer.StateMachine.SendEvent("hide");
        }

        public void ArrowRightContainer_Show()
        {
            _arrowRightContainer.StateMachine.SendEvent("show");
        }

        /// <summary>
        /// EnableNextButton and DisableNextButton call this pair.
        /// </summary>
        public void ArrowRightContainerarrow_Up()
        {
            _arrowRightContainerarrow.StateMachine.SendEvent("up");
        }

        public void ArrowRightContainerarrow_Inactive()
        {
            _arrowRightContainerarrow.StateMachine.SendEvent("inactive");
        }

        public void ArrowRightContainerarrowAnimation_HideAnim()
        {
            _arrowRightContainerarrowAnimation.StateMachine.SendEvent("hideAnim");
        }

        public void ArrowRightContainerarrowAnimation_ShowAnim()
        {
            _arrowRightContainerarrowAnimation.StateMachine.SendEvent("showAnim");
        }

        public void ArrowLeftContainer_Hide()
        {
            _arrowLeftContainer.StateMachine.SendEvent("hide");
        }

        public void ArrowLeftContainer_Show()
        {
            _arrowLeftContainer.StateMachine.SendEvent("show");
        }

        /// <summary>
        /// EnablePreviousButton and DisablePreviousButton call this pair.
        /// </summary>
        public void ArrowLeftContainerarrow_Up()
        {
            _arrowLeftContainerarrow.StateMachine.SendEvent("up");
        }

        public void ArrowLeftContainerarrow_Inactive()
        {
            _arrowLeftContainerarrow.StateMachine.SendEvent("inactive");
        }

        public void ArrowLeftContainerarrowAnimation_HideAnim()
        {
            _arrowLeftContainerarrowAnimation.StateMachine.SendEvent("hideAnim");
        }

        public void ArrowLeftContainerarrowAnimation_ShowAnim()
        {
            _arrowLeftContainerarrowAnimation.StateMachine.SendEvent("showAnim");
        }

        /// <summary>
        /// SetButtonState, SetDefaultButtonState and SetPhoenixState call these panel senders.
        /// Nothing in this class sends "itemLocation" for the panel itself.
        /// </summary>
        public void ButtonsStates_ItemLocation()
        {
            _buttonsStates.StateMachine.SendEvent("itemLocation");
        }

        public void ButtonsStates_StarsConvert()
        {
            _buttonsStates.StateMachine.SendEvent("starsConvert");
        }

        public void ButtonsStates_GoToGrounds()
        {
            _buttonsStates.StateMachine.SendEvent("goToGrounds");
        }

        public void ButtonsStates_CheckCollcection()
        {
            _buttonsStates.StateMachine.SendEvent("checkCollcection");
        }

        public void ConvertItemLocationBtn_Up()
        {
            _convertItemLocationBtn.StateMachine.SendEvent("up");
        }

        /// <summary>
        /// Used for the ConvertDisable and ConvertDisableWithTooltip layouts. In ConvertDisable the
        /// button's close handler is still attached after this state is sent.
        /// </summary>
        public void ConvertItemLocationBtn_Inactive()
        {
            _convertItemLocationBtn.StateMachine.SendEvent("inactive");
        }

        public void ItemLocationBtn_Up()
        {
            _itemLocationBtn.StateMachine.SendEvent("up");
        }

        public void StarsConvertBtn_Up()
        {
            _starsConvertBtn.StateMachine.SendEvent("up");
        }

        public void GoToGroundsBtn_Up()
        {
            _goToGroundsBtn.StateMachine.SendEvent("up");
        }

        public void CheckYourCollectionBtn_Up()
        {
            _checkYourCollectionBtn.StateMachine.SendEvent("up");
        }

        public void ChestButtonIndicatorStates_Off()
        {
            _chestButtonIndicatorStates.StateMachine.SendEvent("off");
        }

        /// <summary>
        /// SetupAvailableStarConverterChest sends this before it starts loading the chest icon.
        /// </summary>
        public void ChestButtonIndicatorStates_On()
        {
            _chestButtonIndicatorStates.StateMachine.SendEvent("on");
        }

        public void SparesAnimationStates_Empty()
        {
            _sparesAnimationStates.StateMachine.SendEvent("empty");
        }

        public void SparesAnimationStates_Middle()
        {
            _sparesAnimationStates.StateMachine.SendEvent("middle");
        }

        public void SparesAnimationStates_Right()
        {
            _sparesAnimationStates.StateMachine.SendEvent("right");
        }

        public void SparesAnimationStates_Phoenix()
        {
            _sparesAnimationStates.StateMachine.SendEvent("phoenix");
        }

        public void SparesStarAnimation_Hide()
        {
            _sparesStarAnimation.StateMachine.SendEvent("hide");
        }

        public void SparesStarAnimation_Show()
        {
            _sparesStarAnimation.StateMachine.SendEvent("show");
        }

        public void WalkthroughStates_Empty()
        {
            _walkthroughStates.StateMachine.SendEvent("empty");
        }

        /// <summary>
        /// ShowTutorial sends only the page 7 show event from code. Page 8 and page 9 show events
        /// are available here but are not sent by this class's logic.
        /// </summary>
        public void WalkthroughStates_Page7Show()
        {
            _walkthroughStates.StateMachine.SendEvent("page7Show");
        }

        public void WalkthroughStates_Page7Hide()
        {
            _walkthroughStates.StateMachine.SendEvent("page7Hide");
        }

        public void WalkthroughStates_Page8Show()
        {
            _walkthroughStates.StateMachine.SendEvent("page8Show");
        }

        public void WalkthroughStates_Page8Hide()
        {
            _walkthroughStates.StateMachine.SendEvent("page8Hide");
        }

        public void WalkthroughStates_Page9Show()
        {
            _walkthroughStates.StateMachine.SendEvent("page9Show");
        }

        public void WalkthroughStates_Page9Hide()
        {
            _walkthroughStates.StateMachine.SendEvent("page9Hide");
        }

        public void Stars_HideStar()
        {
            _stars.StateMachine.SendEvent("hideStar");
        }

        /// <summary>
        /// These send the same names that SetRareness builds for counts 1 to 5, but as plain
        /// strings rather than a ParamEvent.
        /// </summary>
        public void Stars_1Stars()
        {
            _stars.StateMachine.SendEvent("1_stars");
        }

        public void Stars_2Stars()
        {
            _stars.StateMachine.SendEvent("2_stars");
        }

        public void Stars_3Stars()
        {
            _stars.StateMachine.SendEvent("3_stars");
        }

        public void Stars_4Stars()
        {
            _stars.StateMachine.SendEvent("4_stars");
        }

        public void Stars_5Stars()
        {
            _stars.StateMachine.SendEvent("5_stars");
        }

        public void IndicationStates_Empty()
        {
            _indicationStates.StateMachine.SendEvent("empty");
        }

        /// <summary>
        /// These send plain strings, while SetInitTutorialIndicationState sends the same group
        /// names wrapped in ParamEvent&lt;string&gt;.
        /// </summary>
        public void IndicationStates_Group1()
        {
            _indicationStates.StateMachine.SendEvent("group1");
        }

        public void IndicationStates_Group2()
        {
            _indicationStates.StateMachine.SendEvent("group2");
        }

        public void IndicationStates_Group3()
        {
            _indicationStates.StateMachine.SendEvent("group3");
        }

        public void IndicationStates_Group4()
        {
            _indicationStates.StateMachine.SendEvent("group4");
        }

        public void IndicationStates_Group5()
        {
            _indicationStates.StateMachine.SendEvent("group5");
        }

        public void IndicationStates_Group6()
        {
            _indicationStates.StateMachine.SendEvent("group6");
        }

        public void IndicationStates_Group7()
        {
            _indicationStates.StateMachine.SendEvent("group7");
        }

        public void IndicationStates_Group8()
        {
            _indicationStates.StateMachine.SendEvent("group8");
        }

        public void IndicationStates_Group9()
        {
            _indicationStates.StateMachine.SendEvent("group9");
        }

        public void IndicationStates_Group10()
        {
            _indicationStates.StateMachine.SendEvent("group10");
        }

        public void IndicationStates_Group11()
        {
            _indicationStates.StateMachine.SendEvent("group11");
        }

        public void IndicationStates_Group12()
        {
            _indicationStates.StateMachine.SendEvent("group12");
        }

        public void IndicationStates_Multiplier()
        {
            _indicationStates.StateMachine.SendEvent("multiplier");
        }

        public void IndicationStates_Steps()
        {
            _indicationStates.StateMachine.SendEvent("steps");
        }

        public void NextBtn7_Up()
        {
            _nextBtn7.StateMachine.SendEvent("up");
        }

        public void NextBtn8_Up()
        {
            _nextBtn8.StateMachine.SendEvent("up");
        }

        public void SeeYourCollectionBtn_Up()
        {
            _seeYourCollectionBtn.StateMachine.SendEvent("up");
        }

        public void TransitionSound_SoundStop()
        {
            _transitionSound.StateMachine.SendEvent("sound_stop");
        }

        /// <summary>
        /// SwipeTableOnPageChanged calls this on every next or previous page change.
        /// </summary>
        public void TransitionSound_SoundPlay()
        {
            _transitionSound.StateMachine.SendEvent("sound_play");
        }

        /// <summary>
        /// Each lookup after the first runs on a node found on an earlier line. For example,
        /// chestIndicatorStates is found on the popupsStates control, which must already be
        /// assigned. Reordering these lines would make a lookup run on a null parent. Ids such as
        /// "arrow", "itemsTxt" and "sparesTxt" appear under several parents, so each one is looked
        /// up on a specific parent field.
        /// </summary>
        protected override void InitializeComponents()
        {
            _scenePotPopup = _sceneObject.FindById<ProjectionBoundsNode>("scenePotPopup");
            _popups = _scenePotPopup.FindById<LinearLayoutGroupNode>("popups");
            _popupsStates = _popups.FindById<BoundsLayoutElementNode>("popupsStates");
            _popupsStatespopupsStates = _popupsStates.FindById<ControlNode>("popupsStates");
            // Looked up on the outer layout element rather than the inner control of the same id,
            // unlike its sibling state nodes.
            _transitionSound = _popupsStates.FindById<ControlNode>("transitionSound");
            _chestIndicatorStates = _popupsStatespopupsStates.FindById<ControlNode>("chestIndicatorStates");
            _titlePots = _popupsStatespopupsStates.FindById<ControlNode>("titlePots");
            _moreItems = _popupsStatespopupsStates.FindById<ControlNode>("moreItems");
            _closeBtn = _popupsStatespopupsStates.FindById<ButtonNode>("CloseBtn");
            _arrowRightContainer = _popupsStatespopupsStates.FindById<ControlNode>("arrowRightContainer");
            _arrowLeftContainer = _popupsStatespopupsStates.FindById<ControlNode>("arrowLeftContainer");
            _potHolder = _popupsStatespopupsStates.FindById<ContainerNode>("potHolder");
            _itemsMask = _popupsStatespopupsStates.FindById<RasterizerNode>("itemsMask");
            _buttonsStates = _popupsStatespopupsStates.FindById<ControlNode>("buttonsStates");
            _sparesAnimationStates = _popupsStatespopupsStates.FindById<ControlNode>("sparesAnimationStates");
            _sparesStarAnimation = _popupsStatespopupsStates.FindById<ControlNode>("sparesStarAnimation");
            _walkthroughStates = _popupsStatespopupsStates.FindById<ControlNode>("walkthroughStates");
            _titleChestField = _titlePots.FindById<BitmapTextNode>("titleChestField");
            _itemsPagePlaceholder = _itemsMask.FindById<ContainerNode>("itemsPagePlaceholder");
            _convertItemLocationBtn = _buttonsStates.FindById<ButtonNode>("convertItemLocationBtn");
            _itemLocationBtn = _buttonsStates.FindById<ButtonNode>("itemLocationBtn");
            _sparesTxt = _buttonsStates.FindById<ContainerNode>("sparesTxt");
            _starsConvertBtn = _buttonsStates.FindById<ButtonNode>("starsConvertBtn");
            _goToGroundsBtn = _buttonsStates.FindById<ButtonNode>("goToGroundsBtn");
            _checkYourCollectionBtn = _buttonsStates.FindById<ButtonNode>("checkYourCollectionBtn");
            _chestButtonIndicatorStates = _buttonsStates.FindById<ControlNode>("chestButtonIndicatorStates");
            _animationHolder = _sparesAnimationStates.FindById<ContainerNode>("animationHolder");
            _fakeBtn = _walkthroughStates.FindById<WidgetNode>("fakeBtn");
            _itemImageBounds = _walkthroughStates.FindById<RenderStatesNode>("itemImageBounds");
            _stars = _walkthroughStates.FindById<ControlNode>("stars");
            _indicationStates = _walkthroughStates.FindById<ControlNode>("indicationStates");
            _nextBtn7 = _walkthroughStates.FindById<ButtonNode>("nextBtn7");
            _nextBtn8 = _walkthroughStates.FindById<ButtonNode>("nextBtn8");
            _seeYourCollectionBtn = _walkthroughStates.FindById<ButtonNode>("seeYourCollectionBtn");
            _moreItemsitemsTxt = _moreItems.FindById<BitmapTextNode>("itemsTxt");
            // The same id as the more-items text above, but typed as a RenderStatesNode and looked
            // up under the walkthrough states. The walkthrough item name text is found beneath it.
            _walkthroughStatesitemsTxt = _walkthroughStates.FindById<RenderStatesNode>("itemsTxt");
            _arrowRightContainerarrow = _arrowRightContainer.FindById<ButtonNode>("arrow");
            _arrowLeftContainerarrow = _arrowLeftContainer.FindById<ButtonNode>("arrow");
            _arrowRightContainerarrowAnimation = _arrowRightContainer.FindById<ControlNode>("arrowAnimation");
            _arrowLeftContainerarrowAnimation = _arrowLeftContainer.FindById<ControlNode>("arrowAnimation");
            _convertBtnWithTooltip = _convertItemLocationBtn.FindById<ContainerNode>("convertBtnWithTooltip");
            _chestIndicatorHolder = _chestButtonIndicatorStates.FindById<ContainerNode>("chestIndicatorHolder");
            _itemsName = _walkthroughStatesitemsTxt.FindById<MultilineBitmapTextNode>("itemsName");
            _multiplierValue = _indicationStates.FindById<MultilineBitmapTextNode>("multiplierValue");
            _stepsValue = _indicationStates.FindById<MultilineBitmapTextNode>("stepsValue");
            _sparesTxtsparesTxt = _sparesTxt.FindById<BitmapTextNode>("sparesTxt");
            _starsConvertBtnsparesTxt = _starsConvertBtn.FindById<ContainerNode>("sparesTxt");
            _checkYourCollectionBtnsparesTxt = _checkYourCollectionBtn.FindById<ContainerNode>("sparesTxt");
            _seeYourCollectionBtnsparesTxt = _seeYourCollectionBtn.FindById<ContainerNode>("sparesTxt");
            // The node behind TooltipHolder, nested two levels under the convert item location
            // button.
            _convertHolder = _convertBtnWithTooltip.FindById<ContainerNode>("convertHolder");
            _starsConvertBtnsparesTxtsparesTxt = _starsConvertBtnsparesTxt.FindById<BitmapTextNode>("sparesTxt");
            _checkYourCollectionBtnsparesTxtsparesTxt = _checkYourCollectionBtnsparesTxt.FindById<BitmapTextNode>("sparesTxt");
            _seeYourCollectionBtnsparesTxtsparesTxt = _seeYourCollectionBtnsparesTxt.FindById<BitmapTextNode>("sparesTxt");
            // Runs after every field is assigned, so base initialisation that calls the getters
            // above, such as GetPotHolder, sees real nodes. _currentSparesBalanceText is still
            // unset at this point.
            base.InitializeComponents();
        }
    }
}
