/*
 * Connects a scene object's node tree to the album pot popup logic inherited from
 * BaseAlbumPotPopup. It first resolves named nodes into fields, with each node looked up under a
 * parent resolved before it. It then turns base-class calls (chest type, pot source, rarity,
 * tutorial pages, arrows, balances) into text updates or string events sent to those nodes' state
 * machines. The node fields are the only state it holds, apart from the tutorial flag it sets on
 * the base. InitializeComponents must run before any other member touches a field, and
 * InitSummaryScroll needs the popup's bounds to already be laid out.
 */
using System;
using ZALVETIA.Common.UI.UserInterface.BenefitIcons.Factory;
using ZALVETIA.Common.UI.Model.Collectibles.Models;
using ZALVETIA.Common.UserInterface.Collectibles.Chest;
using ZALVETIA.Common.UserInterface.Widgets.SwipeTable;
using Evtero.Events;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Layout;
using Evtero.Scene.V3.Widgets;
using Slots.Common.API.Model.Collectibles;
using Slots.Common.Scene;
using Slots.Common.Scene.Resources;
using Evtero.Ext;
using Evtero.Utils;
using Evtero.Fsm;
using Slots.Common.Screen;
namespace ZALVETIA.Common.UI.UserInterface.CollectiblesCommon.ChestPopup
{
    /// <summary>
    /// Binds this class to its scene object resource for the 16:9 aspect; the node ids looked up in
    /// InitializeComponents must exist in that scene.
    /// </summary>
    [DynamicSceneResource("{LantavexShow}/PotPopup/scene.object", SceneAspect.Aspect16_9)]
    public class AlbumPotPopup : BaseAlbumPotPopup
    {
        /// <summary>
        /// Event names sent unchanged to node state machines, so each must match an event defined
        /// in the scene. SetChestType, SetRareness and SetInitTutorialIndicationState build these
        /// same kinds of strings by interpolation instead of using the constants, so renaming a
        /// constant here does not change what those three methods send.
        /// </summary>
        public static class States
        {
            public const String Empty = "empty";
            public const String Spin = "spin";
            public const String LevelUp = "levelUp";
            public const String Contest = "contest";
            public const String Purchase = "purchase";
            public const String Challenge = "challenge";
            public const String Rush = "rush";
            public const String Leprechaun = "leprechaun";
            public const String VideoAds = "videoAds";
            public const String Chest3 = "chest3";
            public const String Chest4 = "chest4";
            public const String Chest5 = "chest5";
            public const String Chest7 = "chest7";
            public const String Chest8 = "chest8";
            public const String Chest21 = "chest21";
            public const String Chest22 = "chest22";
            public const String Chest23 = "chest23";
            public const String Chest24 = "chest24";
            public const String Chest25 = "chest25";
            public const String Chest26 = "chest26";
            public const String Chest27 = "chest27";
            public const String Chest28 = "chest28";
            public const String Chest31 = "chest31";
            public const String Chest32 = "chest32";
            public const String Chest33 = "chest33";
            public const String Default = "default";
            public const String Show = "show";
            public const String ItemLocation = "itemLocation";
            public const String GoToPath = "goToPath";
            public const String Up = "up";
            public const String Hide = "hide";
            public const String Inactive = "inactive";
            public const String HideAnim = "hideAnim";
            public const String ShowAnim = "showAnim";
            public const String Middle = "middle";
            public const String Right = "right";
            public const String Phoenix = "phoenix";
            public const String Page7Show = "page7Show";
            public const String Page7Hide = "page7Hide";
            public const String Page8Show = "page8Show";
            public const String Page8Hide = "page8Hide";
            public const String Page9Show = "page9Show";
            public const String Page9Hide = "page9Hide";
            public const String HideStar = "hideStar";
            public const String N1Star = "1_star";
            public const String N2Stars = "2_stars";
            public const String N3Stars = "3_stars";
            public const String N4Stars = "4_stars";
            public const String N5Stars = "5_stars";
            public const String Group1 = "group1";
            public const String Group2 = "group2";
            public const String Group3 = "group3";
            public const String Group4 = "group4";
            public const String Group5 = "group5";
            public const String Group6 = "group6";
            public const String Group7 = "group7";
            public const String Group8 = "group8";
            public const String Group9 = "group9";
            public const String Group10 = "group10";
            public const String Group11 = "group11";
            public const String Group12 = "group12";
            public const String Multiplier = "multiplier";
            public const String Steps = "steps";
            public const String SoundStop = "sound_stop";
            public const String SoundPlay = "sound_play";
        }

        /// <summary>
        /// Every node field stays unassigned until InitializeComponents runs. Names that join two
        /// ids (such as _popupsStatespopupsStates or _moreItemsitemsTxt) mark a child found under
        /// the parent named first, because the scene reuses the child id elsewhere.
        /// </summary>
        protected ProjectionBoundsNode _scenePotPopup;
        protected LinearLayoutGroupNode _popups;
        protected BoundsLayoutElementNode _popupsStates;
        /// <summary>
        /// Inner node whose id is the same as its parent's ("popupsStates"). Most popup content is
        /// looked up under this node, not under the outer one.
        /// </summary>
        protected ControlNode _popupsStatespopupsStates;
        protected ControlNode _transitionSound;
        protected ControlNode _chestIndicatorStates;
        protected ControlNode _titlePots;
        protected ControlNode _moreItems;
        protected ControlNode _buttonsStates;
        protected RenderStatesNode _spares;
        protected ButtonNode _closeBtn;
        protected ControlNode _arrowRightContainer;
        protected ControlNode _arrowLeftContainer;
        protected ContainerNode _potHolder;

        protected RasterizerNode _itemsMask;

        protected ControlNode _sparesAnimationStates;
        protected ControlNode _sparesStarAnimation;
        protected ControlNode _walkthroughStates;
        protected BitmapTextNode _titleChestField;
        protected ButtonNode _itemLocationBtn;
        protected ButtonNode _goToPathBtn;
        protected ContainerNode _sparesTxt;
        protected ContainerNode _itemsPagePlaceholder;
        protected ContainerNode _animationHolder;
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
        protected BitmapTextNode _sparesTxtsparesTxt;
        protected ControlNode _arrowAnimation;
        protected MultilineBitmapTextNode _itemsName;
        protected MultilineBitmapTextNode _multiplierValue;
        protected MultilineBitmapTextNode _stepsValue;

        /// <summary>
        /// Only forwards the collaborators to the base. No nodes are resolved here, so fields
        /// cannot be used until InitializeComponents has run.
        /// </summary>
        public AlbumPotPopup(ContainerNode node, ScreenManager screenManager,
            CollectibleChestPageFactory pageFactory,
            IBenefitIconsUiControlFactory benefitIconsUiControlFactory) : base(node, screenManager, pageFactory,
            benefitIconsUiControlFactory)
        {
        }

        /// <summary>
        /// Both buttons close the popup with a ChestCloseResult, and its CloseAction tells whoever
        /// handles the result what to open next. The lambdas are added to Clicked, so calling this
        /// more than once adds more handlers.
        /// </summary>
        protected override void InitializeButtons()
        {
            _itemLocationBtn.Clicked += () => Close(new ChestCloseResult
                {CloseAction = ChestCloseAction.OpenItemLocation});
            _goToPathBtn.Clicked += () => Close(new ChestCloseResult {CloseAction = ChestCloseAction.OpenAlbumPath});
        }

        /// <summary>
        /// Hands the pot container to the base, which decides what to place in it.
        /// </summary>
        protected override ContainerNode GetPotHolder()
        {
            return _potHolder;
        }

        /// <summary>
        /// Returned as a ContainerNode even though the field holds a RenderStatesNode found under
        /// the walkthrough states.
        /// </summary>
        protected override ContainerNode GetItemImageBounds()
        {
            return _itemImageBounds;
        }

        protected override ContainerNode GetAnimationHolder()
        {
            return _animationHolder;
        }

        /// <summary>
        /// Returns the same text node that SetStarBalance writes, so any base code that writes
        /// through this getter and SetStarBalance update one label.
        /// </summary>
        protected override BitmapTextNode GetSparesBalanceText()
        {
            return _sparesTxtsparesTxt;
        }

        /// <summary>
        /// Enable and disable change the arrow button's state (up or inactive) rather than its
        /// visibility; the containers' visibility is set separately through
        /// ArrowRightContainer_Show and ArrowRightContainer_Hide.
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
        /// Plays the transition sound on a Prev or Next page change; any other direction value
        /// falls through the switch and stays silent.
        /// </summary>
        protected override void SwipeTableOnPageChanged(PageChangedDirection direction)
        {
            switch (direction)
            {
                case PageChangedDirection.Prev:
                case PageChangedDirection.Next:
                    TransitionSound_SoundPlay();
                    break;
            }
        }

        /// <summary>
        /// Shows only the arrow containers; whether each arrow button is usable is set separately
        /// by the Enable and Disable overrides above.
        /// </summary>
        public override void ShowSummaryArrows()
        {
            ArrowLeftContainer_Show();
            ArrowRightContainer_Show();
        }

        /// <summary>
        /// Plain ToString, unlike SetStarBalance, which formats with ToCommaSeparatedString.
        /// </summary>
        public override void SetCardsCount(int value)
        {
            _moreItemsitemsTxt.TextRenderer.Text = value.ToString();
        }

        public override void SetChestTitle(string name)
        {
            _titleChestField.TextRenderer.Text = name;
        }

        public override void SetWalkthoughtItemName(String name)
        {
            _itemsName.TextRenderer.Text = name;
        }

        /// <summary>
        /// Sets the base's tutorial flag, shows walkthrough page 7 and wires the tutorial buttons.
        /// Handlers are added with +=, so each further call adds another handler to every button.
        /// The "see your collection" button uses the parameterless Close, while the item-location
        /// and path buttons pass a ChestCloseResult.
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
        /// Wires both arrow buttons to the base's next and previous handlers, then builds the swipe
        /// table for the summary pages. The table is sized from the popup's bounding rectangle, so
        /// this must run after InitializeComponents and after the scene has bounds, and it renders
        /// into the placeholder under the items mask. Each call adds the click handlers again and
        /// creates a new table.
        /// </summary>
        public override void InitSummaryScroll(int summaryPageCount)
        {
            _arrowRightContainerarrow.Clicked += ClickNextButton;
            _arrowLeftContainerarrow.Clicked += ClickPreviousButton;
            // The page count goes both to the navigation behavior and to CreateTable below, so the
            // two receive the same value.
            var rewindOneStrategy = new RewindOneNavigationBehavior(this, summaryPageCount);
            // The aggregator is given an array with a single behavior; more behaviors would go
            // into this array.
            var behavior = new ScrollControlsBehaviorAggregator(new IScrollControlsBehavior[] {rewindOneStrategy});

            // Pages are AlbumPotSummaryUiControl instances with object as their data type, created
            // inside _itemsPagePlaceholder, which sits under the _itemsMask rasterizer node.
            CreateTable<object, AlbumPotSummaryUiControl>(behavior, _scenePotPopup.BoundingRect.ToSize(),
                _itemsPagePlaceholder, summaryPageCount);
        }

        public override void SetStarBalance(int starBalance)
        {
            _sparesTxtsparesTxt.TextRenderer.Text = starBalance.ToCommaSeparatedString();
        }

        /// <summary>
        /// Does nothing in this popup; both arguments are ignored.
        /// </summary>
        public override void SetButtonState(ChestStarConverterInfo chestStarConverterInfo, ChestType chestState)
        {
        }

        /// <summary>
        /// Falls back to the "chest21" title when the scene's title state machine has no state
        /// whose id matches the requested chest. For example, chestType 5 sends "chest5" if a state
        /// "chest5" exists; chestType 6 sends "chest21" if the scene has no state "chest6". The
        /// check uses the state id and then sends the same string as an event, so it relies on each
        /// such state id equalling its event name. It is the scene, not the States list, that
        /// decides which values pass.
        /// </summary>
        public override void SetChestType(int chestType)
        {
            if (_titlePots.StateMachine.FindStateById($"chest{chestType}") == null)
            {
                // Interpolating the constant 21 gives "chest21", the same string as
                // States.Chest21.
                _titlePots.StateMachine.SendEvent($"chest{21}");
                return;
            }

            _titlePots.StateMachine.SendEvent($"chest{chestType}");
        }

        /// <summary>
        /// groupState 3 sends "group3". There is no existence check here, so a value such as 13
        /// sends "group13" without any fallback. The name is wrapped in a ParamEvent&lt;string&gt;,
        /// while the IndicationStates_* methods below send plain strings.
        /// </summary>
        public override void SetInitTutorialIndicationState(int groupState)
        {
            _indicationStates.StateMachine.SendEvent(new ParamEvent<string>($"group{groupState}"));
        }

        /// <summary>
        /// starCount 3 sends "3_stars", the same text as States.N3Stars, wrapped in a
        /// ParamEvent&lt;string&gt;. The event name is built with a plural suffix for every count.
        /// </summary>
        public override void SetRareness(int starCount)
        {
            _stars.StateMachine.SendEvent(new ParamEvent<string>($"{starCount}_stars"));
        }

        /// <summary>
        /// Maps each trigger type to an indicator state. Both rush trigger variants share the rush
        /// state, Multiplier uses the leprechaun state, and every trigger type not listed,
        /// including any added later, shows the empty state.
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
                case CollectiblesTriggerType.Challenge:
                    ChestIndicatorStates_Challenge();
                    break;
                case CollectiblesTriggerType.Purchase:
                    ChestIndicatorStates_Purchase();
                    break;
                case CollectiblesTriggerType.Contest:
                    ChestIndicatorStates_Contest();
                    break;
                case CollectiblesTriggerType.JuweledRushStacked:
                case CollectiblesTriggerType.JuweledRushDualJuwels:
                    ChestIndicatorStates_Rush();
                    break;
                case CollectiblesTriggerType.Multiplier:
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
            ArrowAnimation_ShowAnim();
        }

        /// <summary>
        /// Switches the button group to its go-to-path state; it does not touch the spares
        /// animation's phoenix state, which SparesAnimationPhoenix sets.
        /// </summary>
        public override void SetPhoenixState()
        {
            ButtonsStates_GoToPath();
        }

        /// <summary>
        /// Hides the close button through its Hidden flag instead of a state event; no member here
        /// sets Hidden back to false.
        /// </summary>
        public override void DisableCloseButton()
        {
            _closeBtn.Hidden = true;
        }

        /// <summary>
        /// Each public method from here on sends one States constant to one node's state machine
        /// and does nothing else; its name is the field name followed by the state.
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
        /// SetChestType builds these same event strings itself and does not call these methods.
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

        /// <summary>
        /// Default and Show are the two states this node's methods reach; ShowMoreItems uses Show.
        /// </summary>
        public void MoreItems_Default()
        {
            _moreItems.StateMachine.SendEvent(States.Default);
        }

        public void MoreItems_Show()
        {
            _moreItems.StateMachine.SendEvent(States.Show);
        }

        /// <summary>
        /// Chooses which of the two action buttons the button group shows; SetPhoenixState selects
        /// the go-to-path variant.
        /// </summary>
        public void ButtonsStates_ItemLocation()
        {
            _buttonsStates.StateMachine.SendEvent(States.ItemLocation);
        }

        public void ButtonsStates_GoToPath()
        {
            _buttonsStates.StateMachine.SendEvent(States.GoToPath);
        }

        public void ItemLocationBtn_Up()
        {
            _itemLocationBtn.StateMachine.SendEvent(States.Up);
        }

        public void GoToPathBtn_Up()
        {
            _goToPathBtn.StateMachine.SendEvent(States.Up);
        }

        public void CloseBtn_Up()
        {
            _closeBtn.StateMachine.SendEvent(States.Up);
        }

        /// <summary>
        /// The container methods change whether an arrow appears, while the ...arrow_Up and
        /// ...arrow_Inactive methods change whether the arrow button inside it is active.
        /// </summary>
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

        /// <summary>
        /// This node lives under the right arrow button, so only the right arrow carries this
        /// animation.
        /// </summary>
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
        /// These states drive the spares animation container that GetAnimationHolder exposes to the
        /// base.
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
        /// Walkthrough page states. ShowTutorial opens page 7 and links the page 7 and page 8 hide
        /// events to the two next buttons.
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
        /// These send plain string events, while SetRareness sends a ParamEvent&lt;string&gt; to
        /// the same state machine.
        /// </summary>
        public void Stars_HideStar()
        {
            _stars.StateMachine.SendEvent(States.HideStar);
        }

        public void Stars_1Star()
        {
            _stars.StateMachine.SendEvent(States.N1Star);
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
        /// The group numbers here match the strings that SetInitTutorialIndicationState builds from
        /// its groupState argument.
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

        public void TransitionSound_SoundStop()
        {
            _transitionSound.StateMachine.SendEvent(States.SoundStop);
        }

        /// <summary>
        /// Sent from SwipeTableOnPageChanged on every previous or next page change.
        /// </summary>
        public void TransitionSound_SoundPlay()
        {
            _transitionSound.StateMachine.SendEvent(States.SoundPlay);
        }

        /// <summary>
        /// Each lookup searches under a field assigned on an earlier line, so a line cannot be
        /// moved above the line that resolves its parent. _sceneObject comes from the base and must
        /// already be loaded. base.InitializeComponents is called last, so anything the base does
        /// in it already sees every field here set.
        /// </summary>
        protected override void InitializeComponents()
        {
            _scenePotPopup = _sceneObject.FindById<ProjectionBoundsNode>("scenePotPopup");
            _popups = _scenePotPopup.FindById<LinearLayoutGroupNode>("popups");
            _popupsStates = _popups.FindById<BoundsLayoutElementNode>("popupsStates");
            _popupsStatespopupsStates = _popupsStates.FindById<ControlNode>("popupsStates");
            // Looked up under the outer popupsStates node, unlike the nodes below, which are
            // looked up under the inner one.
            _transitionSound = _popupsStates.FindById<ControlNode>("transitionSound");
            _chestIndicatorStates = _popupsStatespopupsStates.FindById<ControlNode>("chestIndicatorStates");
            _titlePots = _popupsStatespopupsStates.FindById<ControlNode>("titlePots");
            _moreItems = _popupsStatespopupsStates.FindById<ControlNode>("moreItems");
            _buttonsStates = _popupsStatespopupsStates.FindById<ControlNode>("buttonsStates");
            _spares = _popupsStatespopupsStates.FindById<RenderStatesNode>("spares");
            // The id here is "CloseBtn" with a capital C, unlike the other ids, and FindById must
            // match the scene's id exactly.
            _closeBtn = _popupsStatespopupsStates.FindById<ButtonNode>("CloseBtn");
            _arrowRightContainer = _popupsStatespopupsStates.FindById<ControlNode>("arrowRightContainer");
            _arrowLeftContainer = _popupsStatespopupsStates.FindById<ControlNode>("arrowLeftContainer");
            _potHolder = _popupsStatespopupsStates.FindById<ContainerNode>("potHolder");
            _itemsMask = _popupsStatespopupsStates.FindById<RasterizerNode>("itemsMask");
            _sparesAnimationStates = _popupsStatespopupsStates.FindById<ControlNode>("sparesAnimationStates");
            _sparesStarAnimation = _popupsStatespopupsStates.FindById<ControlNode>("sparesStarAnimation");
            _walkthroughStates = _popupsStatespopupsStates.FindById<ControlNode>("walkthroughStates");
            // The chest title text sits inside the titlePots node, so it belongs to the same
            // subtree whose states SetChestType changes.
            _titleChestField = _titlePots.FindById<BitmapTextNode>("titleChestField");
            _itemLocationBtn = _buttonsStates.FindById<ButtonNode>("itemLocationBtn");
            _goToPathBtn = _buttonsStates.FindById<ButtonNode>("goToPathBtn");
            _sparesTxt = _spares.FindById<ContainerNode>("sparesTxt");
            _itemsPagePlaceholder = _itemsMask.FindById<ContainerNode>("itemsPagePlaceholder");
            _animationHolder = _sparesAnimationStates.FindById<ContainerNode>("animationHolder");
            _fakeBtn = _walkthroughStates.FindById<WidgetNode>("fakeBtn");
            _itemImageBounds = _walkthroughStates.FindById<RenderStatesNode>("itemImageBounds");
            _stars = _walkthroughStates.FindById<ControlNode>("stars");
            _indicationStates = _walkthroughStates.FindById<ControlNode>("indicationStates");
            _nextBtn7 = _walkthroughStates.FindById<ButtonNode>("nextBtn7");
            _nextBtn8 = _walkthroughStates.FindById<ButtonNode>("nextBtn8");
            _seeYourCollectionBtn = _walkthroughStates.FindById<ButtonNode>("seeYourCollectionBtn");
            // Two nodes share the id "itemsTxt" and differ in type. This one, under moreItems, is
            // the text node that SetCardsCount writes.
            _moreItemsitemsTxt = _moreItems.FindById<BitmapTextNode>("itemsTxt");
            // The walkthrough's "itemsTxt" is a render-states node, and the item name text is
            // looked up under it further down.
            _walkthroughStatesitemsTxt = _walkthroughStates.FindById<RenderStatesNode>("itemsTxt");
            // Both arrow buttons have the id "arrow", so each one is looked up under its own
            // container.
            _arrowRightContainerarrow = _arrowRightContainer.FindById<ButtonNode>("arrow");
            _arrowLeftContainerarrow = _arrowLeftContainer.FindById<ButtonNode>("arrow");
            _sparesTxtsparesTxt = _sparesTxt.FindById<BitmapTextNode>("sparesTxt");
            // Found under the right arrow button, which must already be resolved on the line
            // above.
            _arrowAnimation = _arrowRightContainerarrow.FindById<ControlNode>("arrowAnimation");
            _itemsName = _walkthroughStatesitemsTxt.FindById<MultilineBitmapTextNode>("itemsName");
            _multiplierValue = _indicationStates.FindById<MultilineBitmapTextNode>("multiplierValue");
            _stepsValue = _indicationStates.FindById<MultilineBitmapTextNode>("stepsValue");
            base.InitializeComponents();
        }
    }
}
