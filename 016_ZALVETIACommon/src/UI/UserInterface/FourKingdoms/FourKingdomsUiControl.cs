/*
 * Drives a four-page album screen built from a scene object. InitializeComponents looks up every
 * named node in the scene tree, and OnInitialize then wires button clicks and fills lookup tables
 * that map a slot index or a sets-group id to a method sending one event to a node's state
 * machine. Most overrides of the base album control just pick an Action from one of those tables
 * and run it. Lists are indexed from 0 for slots 1 to 4, while dictionaries are keyed by group or
 * page id from 1 to 4. A page change runs an async sequence that waits for the slots' disappear
 * animation before switching backgrounds and slot content, then reports back through OnPageShowed.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Evtero;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Layout;
using Evtero.Scene.V3.Widgets;
using Evtero.Fsm;
using Evtero.Ext;
using Slots.Common.Scene;
using Slots.Common.Scene.Resources;
using Evtero.Components;
using ZALVETIA.Common.UI.UserInterface.CollectiblesCommon.Album;

namespace ZALVETIA.Common.UI.UserInterface.FourKingdoms
{
    /// <summary>
    /// The attribute names the scene object resource and the scene aspect this control is tied to;
    /// the ids searched in InitializeComponents refer to nodes inside that object.
    /// </summary>
    [DynamicSceneResource("{FourKingdoms}/Album/albumPage.object", SceneAspect.LobbyAndPopups)]
    public class FourKingdomsUiControl : AlbumUiControlBase, IGryphixIndicator, IInfoTooltipHolder
    {
        /// <summary>
        /// Maps a sets-group id 1 to 4 to the Unlock event of the matching nav-dot lock icon. It is
        /// filled in InitializeSlider and read by UpdateSetGroupOpenState, so an id outside 1 to 4
        /// throws KeyNotFoundException.
        /// </summary>
        private Dictionary<int, Action> _setsGroupLockIconState;
        /// <summary>
        /// Maps a group id to its background event on the current-background node; it is replayed
        /// at the start of the init, change and hide page animations.
        /// </summary>
        private Dictionary<int, Action> _currentSetsGroupBackgrounds;
        /// <summary>
        /// Maps a group id to the same background events, sent to the changing-background node;
        /// used only after the disappear animation finishes, to show the next page's background.
        /// </summary>
        private Dictionary<int, Action> _changingSetsGroupBackgrounds;
        /// <summary>
        /// Maps a group id to the three actions that switch slots 1 to 3 into that group's look;
        /// slot 4 is not part of these lists.
        /// </summary>
        private Dictionary<int, List<Action>> _setsGroupAnimations;
        /// <summary>
        /// Maps a group id to the On event of the matching statue sets-group node, which is sent
        /// when a group is reported complete.
        /// </summary>
        private Dictionary<int, Action> _setsGroupCrownState;
        /// <summary>
        /// Slot index 0 to 3 maps to the Uncollected event of slots 1 to 4; it pairs by index with
        /// the base CollectedStates list.
        /// </summary>
        private List<Action> _notCollectedState;
        /// <summary>
        /// Slot index 0 to 3 maps to the HideComplete badge event; it pairs by index with
        /// ShowCompleteBadge and ShowCompleteWithNewBadges.
        /// </summary>
        private List<Action> _notCompletedStateBadges;

        /// <summary>
        /// Per-group slot action lists, built in InitializeKingdomsAnimation and only reached
        /// through _setsGroupAnimations.
        /// </summary>
        private List<Action> _group1SetsActions;
        private List<Action> _group2SetsActions;
        private List<Action> _group3SetsActions;
        private List<Action> _group4SetsActions;

        /// <summary>
        /// Holds the last value passed to SetButtonState. The path button's click handler reads it
        /// at click time and forwards it to OnMiniGameClicked.
        /// </summary>
        private bool _miniGameButtonState;

        /// <summary>
        /// Scene nodes bound by InitializeComponents. They stay null until that runs, and most
        /// methods here dereference them.
        /// </summary>
        protected BoundsLayoutElementNode _scaleNode;
        protected WidgetNode _swipeArea;
        protected ControlNode _contentStates;
        protected ControlNode _currentBg;
        protected ControlNode _changingBg;
        protected ControlNode _godStates;
        protected ButtonNode _arrow_right;
        protected ButtonNode _arrow_left;
        protected ControlNode _navDots;
        protected ControlNode _statueStates;
        protected ButtonNode _infoBtn;
        protected ControlNode _closedPage;
        protected ControlNode _starConverterHolder;
        /// <summary>
        /// The four slot nodes. Each one holds children with the same ids, so its items counter,
        /// group button, counter and badge containers, lock indicator and name are looked up inside
        /// that slot rather than from the root.
        /// </summary>
        protected ControlNode _slot4current;
        protected ControlNode _slot3current;
        protected ControlNode _slot2current;
        protected ControlNode _slot1current;
        protected ButtonNode _pathButton;
        protected ButtonNode _dot1;
        protected ButtonNode _dot2;
        protected ButtonNode _dot3;
        protected ButtonNode _dot4;
        protected ControlNode _lock1;
        protected ControlNode _lock2;
        protected ControlNode _lock3;
        protected ControlNode _lock4;
        protected ControlNode _setsGroup1;
        protected ControlNode _setsGroup2;
        protected ControlNode _setsGroup3;
        protected ControlNode _setsGroup4;
        /// <summary>
        /// Two nodes share the id tooltipHolder: this one lives under the info button, and
        /// _pathButtontooltipHolder lives under the path button.
        /// </summary>
        protected ContainerNode _tooltipHolder;
        protected ControlNode _indication;
        protected ContainerNode _pathButtontooltipHolder;
        protected BitmapTextNode _slot4currentitemsCounter;
        protected BitmapTextNode _slot3currentitemsCounter;
        protected BitmapTextNode _slot2currentitemsCounter;
        protected BitmapTextNode _slot1currentitemsCounter;
        protected ButtonNode _slot4currentgroupBtn;
        protected ButtonNode _slot3currentgroupBtn;
        protected ButtonNode _slot2currentgroupBtn;
        protected ButtonNode _slot1currentgroupBtn;
        protected ControlNode _slot4currentcounterStatesContainer;
        protected ControlNode _slot3currentcounterStatesContainer;
        protected ControlNode _slot2currentcounterStatesContainer;
        protected ControlNode _slot1currentcounterStatesContainer;
        protected ControlNode _slot4currentcompleteStatesContainer;
        protected ControlNode _slot3currentcompleteStatesContainer;
        protected ControlNode _slot2currentcompleteStatesContainer;
        protected ControlNode _slot1currentcompleteStatesContainer;
        protected ControlNode _slot4currentlockIndicator;
        protected ControlNode _slot3currentlockIndicator;
        protected ControlNode _slot2currentlockIndicator;
        protected ControlNode _slot1currentlockIndicator;
        /// <summary>
        /// Only slots 1 to 3 have a name node bound, so SetNames holds three entries.
        /// </summary>
        protected MultilineBitmapTextNode _slot3currentgodName;
        protected MultilineBitmapTextNode _slot2currentgodName;
        protected MultilineBitmapTextNode _slot1currentgodName;
        protected BitmapTextNode _indicationTxt;
        protected BitmapTextNode _slot4currentcounterStatesContainercounterNewItemsTxt;
        protected BitmapTextNode _slot3currentcounterStatesContainercounterNewItemsTxt;
        protected BitmapTextNode _slot2currentcounterStatesContainercounterNewItemsTxt;
        protected BitmapTextNode _slot1currentcounterStatesContainercounterNewItemsTxt;

        /// <summary>
        /// Raised with no arguments when the info button is clicked; nothing happens if no handler
        /// is attached.
        /// </summary>
        public event Action InfoTooltipClick;

        /// <summary>
        /// Passes the root node to the base control. Nodes are bound in InitializeComponents, not
        /// in this constructor.
        /// </summary>
        public FourKingdomsUiControl(AbstractNode rootNode) : base(rootNode) { }

        /// <summary>
        /// Exposes the star converter holder node to the base class as the container for its
        /// tooltip.
        /// </summary>
        public override ContainerNode StarConverterTooltipHolder => _starConverterHolder;

        /// <summary>
        /// Hands the base class the swipe area widget and the info button's tooltip container.
        /// </summary>
        protected override WidgetNode GetSwipeArea() => _swipeArea;
        protected override ContainerNode GetTooltipHolder() => _tooltipHolder;

        /// <summary>
        /// Relies on the node fields already being set by InitializeComponents. base.OnInitialize
        /// runs first, then the click handlers are wired and the lookup tables are filled. The
        /// overrides below index into those tables, so they have nothing to look up until this
        /// method finishes.
        /// </summary>
        protected override void OnInitialize()
        {
            base.OnInitialize();

            InitializeGroupButtons();
            InitializeKingdomButtons();

            _arrow_right.Clicked += OnNextPageClicked;
            _arrow_left.Clicked += OnPrevPageClicked;
            _infoBtn.Clicked += OnInfoBtnClicked;

            // The lambda reads _miniGameButtonState when the button is clicked, not when it is
            // wired, so it forwards the latest value stored by SetButtonState.
            _pathButton.Clicked += () => OnMiniGameClicked(_miniGameButtonState);

            // These initializers only store method references and none runs an action yet, so
            // their order among themselves does not matter.
            InitializeKingdomsAnimation();

            InitializeNewCounters();
            InitializeItemsCounters();
            InitializeSetNames();
            InitializeCompleteStates();
            InitializeSlider();
            InitializePages();
            InitializeCrownStates();
        }

        private void OnInfoBtnClicked()
        {
            InfoTooltipClick?.Invoke();
        }

        /// <summary>
        /// Slot 4's lock indicator serves as the star converter lock: it is set to Off when the
        /// converter is available and to Static otherwise. The animated On event is sent separately
        /// by ShowStarConverterLockAnimation.
        /// </summary>
        public override void UpdateStarConvertorLockIcon(bool isStarConverterAvailable)
        {
            if (isStarConverterAvailable == true)
            {
                Slot4currentlockIndicator_Off();
            }
            else
            {
                Slot4currentlockIndicator_Static();
            }
        }

        /// <summary>
        /// Each slot's group button reports its slot number, 1 to 4, to the base handler. The
        /// number is a constant in each lambda, so the four handlers stay distinct.
        /// </summary>
        protected override void InitializeGroupButtons()
        {
            _slot1currentgroupBtn.Clicked += () => OnSetOnPageClicked(1);
            _slot2currentgroupBtn.Clicked += () => OnSetOnPageClicked(2);
            _slot3currentgroupBtn.Clicked += () => OnSetOnPageClicked(3);
            _slot4currentgroupBtn.Clicked += () => OnSetOnPageClicked(4);
        }

        /// <summary>
        /// The four nav dots report a sets-group id, 1 to 4, to the base handler; this is the same
        /// key range the page and group dictionaries use.
        /// </summary>
        protected override void InitializeKingdomButtons()
        {
            _dot1.Clicked += () => OnSetsGroupClicked(1);
            _dot2.Clicked += () => OnSetsGroupClicked(2);
            _dot3.Clicked += () => OnSetsGroupClicked(3);
            _dot4.Clicked += () => OnSetsGroupClicked(4);
        }

        /// <summary>
        /// Index 0 to 2 map to slots 1 to 3; slot 4 has no name node.
        /// </summary>
        private void InitializeSetNames()
        {
            SetNames = new List<MultilineBitmapTextNode>() { _slot1currentgodName, _slot2currentgodName, _slot3currentgodName };
        }

        /// <summary>
        /// The three lists run in parallel: index i holds slot i+1's new-items text node, its
        /// show-counter event and its hide-counter event. For example, index 2 is slot 3 in all
        /// three lists.
        /// </summary>
        protected override void InitializeNewCounters()
        {
            NewCounterText = new List<BitmapTextNode>() { _slot1currentcounterStatesContainercounterNewItemsTxt, _slot2currentcounterStatesContainercounterNewItemsTxt, _slot3currentcounterStatesContainercounterNewItemsTxt, _slot4currentcounterStatesContainercounterNewItemsTxt };
            NewCounterEnabledStates = new List<Action> { Slot1currentcounterStatesContainer_ShowCounter, Slot2currentcounterStatesContainer_ShowCounter, Slot3currentcounterStatesContainer_ShowCounter, Slot4currentcounterStatesContainer_ShowCounter };
            NewCounterDisabledStates = new List<Action> { Slot1currentcounterStatesContainer_HideCounter, Slot2currentcounterStatesContainer_HideCounter, Slot3currentcounterStatesContainer_HideCounter, Slot4currentcounterStatesContainer_HideCounter };
        }

        /// <summary>
        /// Index 0 to 3 are slots 1 to 4, matching the setId indexing used by
        /// SetItemsCountInternal.
        /// </summary>
        protected override void InitializeItemsCounters()
        {
            ItemCounts = new List<BitmapTextNode>() { _slot1currentitemsCounter, _slot2currentitemsCounter, _slot3currentitemsCounter, _slot4currentitemsCounter };
        }

        /// <summary>
        /// Five parallel lists indexed 0 to 3 for slots 1 to 4. They hold the collected and
        /// uncollected slot states, plus the show, hide and counter-complete badge events of each
        /// slot's complete container.
        /// </summary>
        protected override void InitializeCompleteStates()
        {
            CollectedStates = new List<Action> { Slot1current_Collected, Slot2current_Collected, Slot3current_Collected, Slot4current_Collected };
            _notCollectedState = new List<Action> { Slot1current_Uncollected, Slot2current_Uncollected, Slot3current_Uncollected, Slot4current_Uncollected };
            ShowCompleteBadge = new List<Action> { Slot1currentcompleteStatesContainer_ShowComplete, Slot2currentcompleteStatesContainer_ShowComplete, Slot3currentcompleteStatesContainer_ShowComplete, Slot4currentcompleteStatesContainer_ShowComplete };
            _notCompletedStateBadges = new List<Action> { Slot1currentcompleteStatesContainer_HideComplete, Slot2currentcompleteStatesContainer_HideComplete, Slot3currentcompleteStatesContainer_HideComplete, Slot4currentcompleteStatesContainer_HideComplete };
            ShowCompleteWithNewBadges = new List<Action> { Slot1currentcompleteStatesContainer_CouterComplete, Slot2currentcompleteStatesContainer_CouterComplete, Slot3currentcompleteStatesContainer_CouterComplete, Slot4currentcompleteStatesContainer_CouterComplete };
        }

        /// <summary>
        /// Nav-dot transition keys pack two page numbers into one int as two digits, from then to.
        /// Moving from page 3 to page 4 uses key 34, and moving back uses 43. Only neighbouring
        /// pages have entries, so a pair such as 1 to 3 (key 13) has none.
        /// </summary>
        protected override void InitializeSlider()
        {
            DotsAnimations = new Dictionary <int, Action> { { 12, NavDots_1to2 }, { 23, NavDots_2to3 }, { 32, NavDots_3to2 }, { 21, NavDots_2to1 }, { 34, NavDots_3to4 }, { 43, NavDots_4to3} };
            _setsGroupLockIconState = new Dictionary <int, Action> { { 1, Lock1_Unlock }, { 2, Lock2_Unlock }, { 3, Lock3_Unlock }, { 4, Lock4_Unlock} };
        }

        /// <summary>
        /// AlbumPages is left empty. NavDotsStates maps page ids 1 to 4 to the resting nav-dot
        /// state for that page.
        /// </summary>
        protected override void InitializePages()
        {
            AlbumPages = new Dictionary <int, Action> { };
            NavDotsStates = new Dictionary <int, Action> { { 1, NavDots_Page1 }, { 2, NavDots_Page2 }, { 3, NavDots_Page3}, { 4, NavDots_Page4} };
        }

        /// <summary>
        /// Maps a group id to the On event of the matching statue group node.
        /// </summary>
        private void InitializeCrownStates()
        {
            _setsGroupCrownState = new Dictionary<int, Action>() { { 1, SetsGroup1_On }, { 2, SetsGroup2_On }, { 3, SetsGroup3_On }, { 4, SetsGroup4_On } };
        }

        /// <summary>
        /// Sends the animated On event to slot 4's lock indicator, unlike the Static state that
        /// UpdateStarConvertorLockIcon sets when the converter is unavailable.
        /// </summary>
        public override void ShowStarConverterLockAnimation()
        {
            Slot4currentlockIndicator_On();
        }

        /// <summary>
        /// The four arrow overrides map an enabled or disabled request to the up or dis event of
        /// the matching arrow button. They change only the visual state, not the button's Disabled
        /// flag.
        /// </summary>
        protected override void ShowArrowLeftState()
        {
            ArrowLeft_Up();
        }

        protected override void ShowArrowLeftDisabledState()
        {
            ArrowLeft_Dis();
        }

        protected override void ShowArrowRightState()
        {
            ArrowRight_Up();
        }

        protected override void ShowArrowRightDisabledState()
        {
            ArrowRight_Dis();
        }

        /// <summary>
        /// Writes the count as a number through the text renderer. setId is a 0-based index, so
        /// setId 0 is slot 1.
        /// </summary>
        protected override void ShowNewItemsAmount(int setId, int newItemsCount)
        {
            NewCounterText[setId].TextRenderer.Number = newItemsCount;
        }

        /// <summary>
        /// Runs the show-counter event of slot setId+1. The list has four entries, so setId must be
        /// 0 to 3.
        /// </summary>
        protected override void ShowNewItemsEnabledState(int setId)
        {
            NewCounterEnabledStates[setId]();
        }

        protected override void ShowNewItemsDisabledState(int setId)
        {
            NewCounterDisabledStates[setId]();
        }

        /// <summary>
        /// Replaces the whole items-counter text of slot setId+1 with the caller's formatted
        /// string.
        /// </summary>
        protected override void SetItemsCountInternal(int setId, string text)
        {
            ItemCounts[setId].TextRenderer.Text = text;
        }

        /// <summary>
        /// SetNames holds three nodes, so valid setId values here are 0 to 2.
        /// </summary>
        protected override void SetNameOfSetInternal(int setId, string setName)
        {
            SetNames[setId].TextRenderer.Text = setName;
        }

        /// <summary>
        /// Picks between the parallel collected and uncollected lists for slot setId+1. For
        /// example, setId 1 with isCompleted false sends uncollected to slot 2.
        /// </summary>
        protected override void SetGroupCollectedState(int setId, bool isCompleted)
        {
            if(isCompleted == true)
            {
                CollectedStates[setId]();
            }
            else
            {
                _notCollectedState[setId]();
            }
        }

        /// <summary>
        /// The three badge overrides each run one event on the complete container of slot setId+1:
        /// show, hide, or the counter-complete variant.
        /// </summary>
        protected override void ShowSetCollectedState(int setId)
        {
            ShowCompleteBadge[setId]();
        }

        protected override void ShowSetNotCollectedBadge(int setId)
        {
            _notCompletedStateBadges[setId]();
        }

        protected override void ShowSetWithNewItemsCollectedState(int setId)
        {
            ShowCompleteWithNewBadges[setId]();
        }

        /// <summary>
        /// Builds the per-group slot lists and the two background tables. For group 2, the slot
        /// list sends setsGroup2 to slots 1, 2 and 3 in that order.
        /// </summary>
        private void InitializeKingdomsAnimation()
        {
            _group1SetsActions = new List<Action> { Slot1current_SetsGroup1, Slot2current_SetsGroup1, Slot3current_SetsGroup1 };
            _group2SetsActions = new List<Action> { Slot1current_SetsGroup2, Slot2current_SetsGroup2, Slot3current_SetsGroup2 };
            _group3SetsActions = new List<Action> { Slot1current_SetsGroup3, Slot2current_SetsGroup3, Slot3current_SetsGroup3 };
            _group4SetsActions = new List<Action> { Slot1current_SetsGroup4, Slot2current_SetsGroup4, Slot3current_SetsGroup4 };

            _setsGroupAnimations = new Dictionary<int, List<Action>> { { 1, _group1SetsActions }, { 2, _group2SetsActions }, { 3, _group3SetsActions }, { 4, _group4SetsActions } };
            _currentSetsGroupBackgrounds = new Dictionary <int, Action> { { 1, CurrentBg_SetBg1 }, { 2, CurrentBg_SetBg2 }, { 3, CurrentBg_SetBg3 }, { 4, CurrentBg_SetBg4 } };
            _changingSetsGroupBackgrounds = new Dictionary <int, Action> { { 1, ChangingBg_SetBg1 }, { 2, ChangingBg_SetBg2 }, { 3, ChangingBg_SetBg3 }, { 4, ChangingBg_SetBg4 } };
        }

        /// <summary>
        /// Shows the closed-page overlay when the current group is not open, and hides it when it
        /// is.
        /// </summary>
        public override void UpdateMainPageLockState(bool isSetsGroupOpen)
        {
            if(isSetsGroupOpen == true)
            {
                ClosedPage_Hide();
            }
            else
            {
                ClosedPage_Show();
            }
        }

        /// <summary>
        /// Disabling sets Disabled and sends the "dis" event. Enabling clears Disabled and sends
        /// the "up" event.
        /// </summary>
        public override void SetMiniGameButtonState(bool enabled)
        {
            // Unlike SetButtonState, this method also changes the button's Disabled flag, and it
            // leaves _miniGameButtonState untouched.
            if(enabled == true)
            {
                _pathButton.Disabled = false;
                PathButton_Up();
            }
            else
            {
                _pathButton.Disabled = true;
                PathButton_Dis();
            }
        }

        /// <summary>
        /// This method only unlocks. Each listed group id sends Unlock to its lock icon, groups not
        /// listed keep their state, and an empty list does nothing.
        /// </summary>
        public override void UpdateSetsGroupOpenState(List<int> groupIds)
        {
            foreach (var groupId in groupIds)
            {
                UpdateSetGroupOpenState(groupId);
            }
        }

        private void UpdateSetGroupOpenState(int groupId)
        {
            _setsGroupLockIconState[groupId]();
        }

        /// <summary>
        /// Turns on the statue node of group groupId, which must be 1 to 4 to be found in the
        /// dictionary.
        /// </summary>
        public override void UpdateSetsGroupCompletedState(int groupId)
        {
            _setsGroupCrownState[groupId]();
        }

        /// <summary>
        /// Sets the current background for the page first, then switches slots 1 to 3 to that
        /// group's look, and only then sends init to the content node.
        /// </summary>
        public override void InitPageAnimation(int currentPageId)
        {
            _currentSetsGroupBackgrounds[currentPageId]();
            
            SetupSetsGroup(currentPageId);
            
            ContentStates_Init();
        }

        /// <summary>
        /// Runs the page's three slot actions in list order. The page id is used as a sets-group
        /// id, so pages and groups share the 1 to 4 numbering.
        /// </summary>
        private void SetupSetsGroup(int currentPageId)
        {
            foreach (var setsGroupAction in _setsGroupAnimations[currentPageId])
            {
                setsGroupAction();
            }
        }

        /// <summary>
        /// Returns before the new page is in place. The content node gets change and the old page's
        /// background is re-sent, then FinishDisappearPageAnimation carries on without being
        /// awaited.
        /// </summary>
        public override void ChangePageAnimation(int currentPageId, int nextPageId, bool isNextSetsGroupOpened)
        {
            ContentStates_Change();
            _currentSetsGroupBackgrounds[currentPageId]();

            FinishDisappearPageAnimation(nextPageId);
        }

        /// <summary>
        /// Being async void, this method continues on its own after its first await, by which time
        /// ChangePageAnimation has already returned.
        /// </summary>
        private async void FinishDisappearPageAnimation(int nextPageId)
        {
            // Hides the closed-page overlay before the transition, whatever the next group's open
            // state is.
            UpdateMainPageLockState(true);
            // Posts the same event name as States.Disappear to the slots container. It waits for
            // that event to complete before setting up the next page's content, so the swap
            // happens after the old slots have disappeared.
            await _godStates.PostStateMachineEventAsync("disappear");
            
            // The next page's background goes to the changing-background node, not the current
            // one. The slots then switch to the next group, and OnPageShowed reports the finished
            // page to the base class.
            _changingSetsGroupBackgrounds[nextPageId]();
            SetupSetsGroup(nextPageId);

            OnPageShowed();
        }

        /// <summary>
        /// Re-sends the current page's background, then sends hide to the content node.
        /// </summary>
        public override void HidePageAnimation(int currentPageId)
        {
            _currentSetsGroupBackgrounds[currentPageId]();
            ContentStates_Hide();
        }
        
        /// <summary>
        /// Switches the indication to its spins state and writes the count; for example, 3 gives
        /// the text "3 Spins".
        /// </summary>
        public void SetSpinCount(int count)
        {
            Indication_Spins();
            SetIndicationText(count);
        }

        /// <summary>
        /// Stores the value that the path button forwards on click. Disabling also sends dis to the
        /// button, while enabling only stores the value, sends no event and leaves the Disabled
        /// flag as it was.
        /// </summary>
        public void SetButtonState(bool isEnabled)
        {
            _miniGameButtonState = isEnabled;
            if (!isEnabled)
            {
                PathButton_Dis();
            }
        }

        /// <summary>
        /// Switches the indication to its empty state without touching the spin text.
        /// </summary>
        public void SetEmptySpinCount()
        {
            Indication_Empty();
        }

        /// <summary>
        /// Returns the tooltip container under the path button, which is a different node from the
        /// info button's container returned by GetInfoTooltipHolder.
        /// </summary>
        public ContainerNode GetMiniGameTooltipHolder()
        {
            return _pathButtontooltipHolder;
        }

        /// <summary>
        /// Uses the singular only for exactly 1: 1 gives "1 Spin", 0 gives "0 Spins" and 2 gives "2
        /// Spins".
        /// </summary>
        private void SetIndicationText(int count)
        {
            var pluralSffix = count == 1 ? "Spin" : "Spins";
            _indicationTxt.TextRenderer.Text = $"{count} {pluralSffix}";
        }
        
        public ContainerNode GetInfoTooltipHolder()
        {
            return _tooltipHolder;
        }

        /// <summary>
        /// Each method from here on sends one constant from States to one node's state machine. The
        /// content node receives init, hide, change and changed.
        /// </summary>
        public void ContentStates_Init()
        {
            _contentStates.StateMachine.SendEvent(States.Init);
        }

        public void ContentStates_Hide()
        {
            _contentStates.StateMachine.SendEvent(States.Hide);
        }

        public void ContentStates_Change()
        {
            _contentStates.StateMachine.SendEvent(States.Change);
        }

        public void ContentStates_Changed()
        {
            _contentStates.StateMachine.SendEvent(States.Changed);
        }

        /// <summary>
        /// Background events for the current-background node, reached through
        /// _currentSetsGroupBackgrounds by group id.
        /// </summary>
        public void CurrentBg_SetBg1()
        {
            _currentBg.StateMachine.SendEvent(States.SetBg1);
        }

        public void CurrentBg_SetBg2()
        {
            _currentBg.StateMachine.SendEvent(States.SetBg2);
        }

        public void CurrentBg_SetBg3()
        {
            _currentBg.StateMachine.SendEvent(States.SetBg3);
        }

        public void CurrentBg_SetBg4()
        {
            _currentBg.StateMachine.SendEvent(States.SetBg4);
        }

        /// <summary>
        /// The same four background events for the changing-background node, used for the incoming
        /// page during a change.
        /// </summary>
        public void ChangingBg_SetBg1()
        {
            _changingBg.StateMachine.SendEvent(States.SetBg1);
        }

        public void ChangingBg_SetBg2()
        {
            _changingBg.StateMachine.SendEvent(States.SetBg2);
        }

        public void ChangingBg_SetBg3()
        {
            _changingBg.StateMachine.SendEvent(States.SetBg3);
        }

        public void ChangingBg_SetBg4()
        {
            _changingBg.StateMachine.SendEvent(States.SetBg4);
        }

        /// <summary>
        /// Events for the slots container. FinishDisappearPageAnimation posts disappear to this
        /// node directly through the awaitable call rather than through these methods.
        /// </summary>
        public void GodStates_Init()
        {
            _godStates.StateMachine.SendEvent(States.Init);
        }

        public void GodStates_Disappear()
        {
            _godStates.StateMachine.SendEvent(States.Disappear);
        }

        public void GodStates_Appear()
        {
            _godStates.StateMachine.SendEvent(States.Appear);
        }

        public void GodStates_Hide()
        {
            _godStates.StateMachine.SendEvent(States.Hide);
        }

        /// <summary>
        /// Slot 4 events. Slot 4's lock indicator also serves as the star converter lock, and its
        /// SetsGroup events are not in the per-group slot lists.
        /// </summary>
        public void Slot4current_Uncollected()
        {
            _slot4current.StateMachine.SendEvent(States.Uncollected);
        }

        public void Slot4current_Collected()
        {
            _slot4current.StateMachine.SendEvent(States.Collected);
        }

        public void Slot4current_SetsGroup1()
        {
            _slot4current.StateMachine.SendEvent(States.SetsGroup1);
        }

        public void Slot4current_SetsGroup2()
        {
            _slot4current.StateMachine.SendEvent(States.SetsGroup2);
        }

        public void Slot4current_SetsGroup3()
        {
            _slot4current.StateMachine.SendEvent(States.SetsGroup3);
        }

        public void Slot4current_SetsGroup4()
        {
            _slot4current.StateMachine.SendEvent(States.SetsGroup4);
        }

        public void Slot4currentgroupBtn_Up()
        {
            _slot4currentgroupBtn.StateMachine.SendEvent(States.Up);
        }

        public void Slot4currentcounterStatesContainer_HideCounter()
        {
            _slot4currentcounterStatesContainer.StateMachine.SendEvent(States.HideCounter);
        }

        public void Slot4currentcounterStatesContainer_ShowCounter()
        {
            _slot4currentcounterStatesContainer.StateMachine.SendEvent(States.ShowCounter);
        }

        public void Slot4currentcompleteStatesContainer_HideComplete()
        {
            _slot4currentcompleteStatesContainer.StateMachine.SendEvent(States.HideComplete);
        }

        public void Slot4currentcompleteStatesContainer_ShowComplete()
        {
            _slot4currentcompleteStatesContainer.StateMachine.SendEvent(States.ShowComplete);
        }

        public void Slot4currentcompleteStatesContainer_CouterComplete()
        {
            _slot4currentcompleteStatesContainer.StateMachine.SendEvent(States.CouterComplete);
        }

        public void Slot4currentlockIndicator_Off()
        {
            _slot4currentlockIndicator.StateMachine.SendEvent(States.Off);
        }

        public void Slot4currentlockIndicator_On()
        {
            _slot4currentlockIndicator.StateMachine.SendEvent(States.On);
        }

        public void Slot4currentlockIndicator_Static()
        {
            _slot4currentlockIndicator.StateMachine.SendEvent(States.Static);
        }

        /// <summary>
        /// Slot 3 events, which mirror slot 4's and are reached through the index-2 entries of the
        /// slot lists.
        /// </summary>
        public void Slot3current_Uncollected()
        {
            _slot3current.StateMachine.SendEvent(States.Uncollected);
        }

        public void Slot3current_Collected()
        {
            _slot3current.StateMachine.SendEvent(States.Collected);
        }

        public void Slot3current_SetsGroup1()
        {
            _slot3current.StateMachine.SendEvent(States.SetsGroup1);
        }

        public void Slot3current_SetsGroup2()
        {
            _slot3current.StateMachine.SendEvent(States.SetsGroup2);
        }

        public void Slot3current_SetsGroup3()
        {
            _slot3current.StateMachine.SendEvent(States.SetsGroup3);
        }

        public void Slot3current_SetsGroup4()
        {
            _slot3current.StateMachine.SendEvent(States.SetsGroup4);
        }

        public void Slot3currentgroupBtn_Up()
        {
            _slot3currentgroupBtn.StateMachine.SendEvent(States.Up);
        }

        public void Slot3currentcounterStatesContainer_HideCounter()
        {
            _slot3currentcounterStatesContainer.StateMachine.SendEvent(States.HideCounter);
        }

        public void Slot3currentcounterStatesContainer_ShowCounter()
        {
            _slot3currentcounterStatesContainer.StateMachine.SendEvent(States.ShowCounter);
        }

        public void Slot3currentcompleteStatesContainer_HideComplete()
        {
            _slot3currentcompleteStatesContainer.StateMachine.SendEvent(States.HideComplete);
        }

        public void Slot3currentcompleteStatesContainer_ShowComplete()
        {
            _slot3currentcompleteStatesContainer.StateMachine.SendEvent(States.ShowComplete);
        }

        public void Slot3currentcompleteStatesContainer_CouterComplete()
        {
            _slot3currentcompleteStatesContainer.StateMachine.SendEvent(States.CouterComplete);
        }

        public void Slot3currentlockIndicator_Off()
        {
            _slot3currentlockIndicator.StateMachine.SendEvent(States.Off);
        }

        public void Slot3currentlockIndicator_On()
        {
            _slot3currentlockIndicator.StateMachine.SendEvent(States.On);
        }

        public void Slot3currentlockIndicator_Static()
        {
            _slot3currentlockIndicator.StateMachine.SendEvent(States.Static);
        }

        /// <summary>
        /// Slot 2 events, reached through the index-1 entries of the slot lists.
        /// </summary>
        public void Slot2current_Uncollected()
        {
            _slot2current.StateMachine.SendEvent(States.Uncollected);
        }

        public void Slot2current_Collected()
        {
            _slot2current.StateMachine.SendEvent(States.Collected);
        }

        public void Slot2current_SetsGroup1()
        {
            _slot2current.StateMachine.SendEvent(States.SetsGroup1);
        }

        public void Slot2current_SetsGroup2()
        {
            _slot2current.StateMachine.SendEvent(States.SetsGroup2);
        }

        public void Slot2current_SetsGroup3()
        {
            _slot2current.StateMachine.SendEvent(States.SetsGroup3);
        }

        public void Slot2current_SetsGroup4()
        {
            _slot2current.StateMachine.SendEvent(States.SetsGroup4);
        }

        public void Slot2currentgroupBtn_Up()
        {
            _slot2currentgroupBtn.StateMachine.SendEvent(States.Up);
        }

        public void Slot2currentcounterStatesContainer_HideCounter()
        {
            _slot2currentcounterStatesContainer.StateMachine.SendEvent(States.HideCounter);
        }

        public void Slot2currentcounterStatesContainer_ShowCounter()
        {
            _slot2currentcounterStatesContainer.StateMachine.SendEvent(States.ShowCounter);
        }

        public void Slot2currentcompleteStatesContainer_HideComplete()
        {
            _slot2currentcompleteStatesContainer.StateMachine.SendEvent(States.HideComplete);
        }

        public void Slot2currentcompleteStatesContainer_ShowComplete()
        {
            _slot2currentcompleteStatesContainer.StateMachine.SendEvent(States.ShowComplete);
        }

        public void Slot2currentcompleteStatesContainer_CouterComplete()
        {
            _slot2currentcompleteStatesContainer.StateMachine.SendEvent(States.CouterComplete);
        }

        public void Slot2currentlockIndicator_Off()
        {
            _slot2currentlockIndicator.StateMachine.SendEvent(States.Off);
        }

        public void Slot2currentlockIndicator_On()
        {
            _slot2currentlockIndicator.StateMachine.SendEvent(States.On);
        }

        public void Slot2currentlockIndicator_Static()
        {
            _slot2currentlockIndicator.StateMachine.SendEvent(States.Static);
        }

        /// <summary>
        /// Slot 1 events, reached through the index-0 entries of the slot lists.
        /// </summary>
        public void Slot1current_Uncollected()
        {
            _slot1current.StateMachine.SendEvent(States.Uncollected);
        }

        public void Slot1current_Collected()
        {
            _slot1current.StateMachine.SendEvent(States.Collected);
        }

        public void Slot1current_SetsGroup1()
        {
            _slot1current.StateMachine.SendEvent(States.SetsGroup1);
        }

        public void Slot1current_SetsGroup2()
        {
            _slot1current.StateMachine.SendEvent(States.SetsGroup2);
        }

        public void Slot1current_SetsGroup3()
        {
            _slot1current.StateMachine.SendEvent(States.SetsGroup3);
        }

        public void Slot1current_SetsGroup4()
        {
            _slot1current.StateMachine.SendEvent(States.SetsGroup4);
        }

        public void Slot1currentgroupBtn_Up()
        {
            _slot1currentgroupBtn.StateMachine.SendEvent(States.Up);
        }

        public void Slot1currentcounterStatesContainer_HideCounter()
        {
            _slot1currentcounterStatesContainer.StateMachine.SendEvent(States.HideCounter);
        }

        public void Slot1currentcounterStatesContainer_ShowCounter()
        {
            _slot1currentcounterStatesContainer.StateMachine.SendEvent(States.ShowCounter);
        }

        public void Slot1currentcompleteStatesContainer_HideComplete()
        {
            _slot1currentcompleteStatesContainer.StateMachine.SendEvent(States.HideComplete);
        }

        public void Slot1currentcompleteStatesContainer_ShowComplete()
        {
            _slot1currentcompleteStatesContainer.StateMachine.SendEvent(States.ShowComplete);
        }

        public void Slot1currentcompleteStatesContainer_CouterComplete()
        {
            _slot1currentcompleteStatesContainer.StateMachine.SendEvent(States.CouterComplete);
        }

        public void Slot1currentlockIndicator_Off()
        {
            _slot1currentlockIndicator.StateMachine.SendEvent(States.Off);
        }

        public void Slot1currentlockIndicator_On()
        {
            _slot1currentlockIndicator.StateMachine.SendEvent(States.On);
        }

        public void Slot1currentlockIndicator_Static()
        {
            _slot1currentlockIndicator.StateMachine.SendEvent(States.Static);
        }

        /// <summary>
        /// The path button's up and dis visual states; SetMiniGameButtonState pairs them with the
        /// Disabled flag.
        /// </summary>
        public void PathButton_Up()
        {
            _pathButton.StateMachine.SendEvent(States.Up);
        }

        public void PathButton_Dis()
        {
            _pathButton.StateMachine.SendEvent(States.Dis);
        }

        /// <summary>
        /// The indication under the path button switches between an empty state and a spins state
        /// that shows indicationTxt.
        /// </summary>
        public void Indication_Empty()
        {
            _indication.StateMachine.SendEvent(States.Empty);
        }

        public void Indication_Spins()
        {
            _indication.StateMachine.SendEvent(States.Spins);
        }

        /// <summary>
        /// Arrow events used by the arrow state overrides.
        /// </summary>
        public void ArrowRight_Up()
        {
            _arrow_right.StateMachine.SendEvent(States.Up);
        }

        public void ArrowRight_Dis()
        {
            _arrow_right.StateMachine.SendEvent(States.Dis);
        }

        public void ArrowLeft_Up()
        {
            _arrow_left.StateMachine.SendEvent(States.Up);
        }

        public void ArrowLeft_Dis()
        {
            _arrow_left.StateMachine.SendEvent(States.Dis);
        }

        /// <summary>
        /// The page events are the resting states stored in NavDotsStates, and the transition
        /// events are the ones stored in DotsAnimations. Their constants carry an N prefix since a
        /// C# identifier cannot start with a digit, while the event strings are 1to2 and so on.
        /// </summary>
        public void NavDots_Page1()
        {
            _navDots.StateMachine.SendEvent(States.Page1);
        }

        public void NavDots_1to2()
        {
            _navDots.StateMachine.SendEvent(States.N1to2);
        }

        public void NavDots_2to1()
        {
            _navDots.StateMachine.SendEvent(States.N2to1);
        }

        public void NavDots_Page2()
        {
            _navDots.StateMachine.SendEvent(States.Page2);
        }

        public void NavDots_2to3()
        {
            _navDots.StateMachine.SendEvent(States.N2to3);
        }

        public void NavDots_3to2()
        {
            _navDots.StateMachine.SendEvent(States.N3to2);
        }

        public void NavDots_Page3()
        {
            _navDots.StateMachine.SendEvent(States.Page3);
        }

        public void NavDots_3to4()
        {
            _navDots.StateMachine.SendEvent(States.N3to4);
        }

        public void NavDots_4to3()
        {
            _navDots.StateMachine.SendEvent(States.N4to3);
        }

        public void NavDots_Page4()
        {
            _navDots.StateMachine.SendEvent(States.Page4);
        }

        /// <summary>
        /// Up events for the four nav dot buttons.
        /// </summary>
        public void Dot1_Up()
        {
            _dot1.StateMachine.SendEvent(States.Up);
        }

        public void Dot2_Up()
        {
            _dot2.StateMachine.SendEvent(States.Up);
        }

        public void Dot3_Up()
        {
            _dot3.StateMachine.SendEvent(States.Up);
        }

        public void Dot4_Up()
        {
            _dot4.StateMachine.SendEvent(States.Up);
        }

        /// <summary>
        /// Lock icons beside the nav dots; the Unlock events are the ones that
        /// _setsGroupLockIconState runs.
        /// </summary>
        public void Lock1_Lock()
        {
            _lock1.StateMachine.SendEvent(States.Lock);
        }

        public void Lock1_Unlock()
        {
            _lock1.StateMachine.SendEvent(States.Unlock);
        }

        public void Lock2_Lock()
        {
            _lock2.StateMachine.SendEvent(States.Lock);
        }

        public void Lock2_Unlock()
        {
            _lock2.StateMachine.SendEvent(States.Unlock);
        }

        public void Lock3_Lock()
        {
            _lock3.StateMachine.SendEvent(States.Lock);
        }

        public void Lock3_Unlock()
        {
            _lock3.StateMachine.SendEvent(States.Unlock);
        }

        public void Lock4_Lock()
        {
            _lock4.StateMachine.SendEvent(States.Lock);
        }

        public void Lock4_Unlock()
        {
            _lock4.StateMachine.SendEvent(States.Unlock);
        }

        /// <summary>
        /// Statue states 0 to 12 on the statue node, sent as statue0 to statue12.
        /// </summary>
        public void StatueStates_Statue0()
        {
            _statueStates.StateMachine.SendEvent(States.Statue0);
        }

        public void StatueStates_Statue1()
        {
            _statueStates.StateMachine.SendEvent(States.Statue1);
        }

        public void StatueStates_Statue2()
        {
            _statueStates.StateMachine.SendEvent(States.Statue2);
        }

        public void StatueStates_Statue3()
        {
            _statueStates.StateMachine.SendEvent(States.Statue3);
        }

        public void StatueStates_Statue4()
        {
            _statueStates.StateMachine.SendEvent(States.Statue4);
        }

        public void StatueStates_Statue5()
        {
            _statueStates.StateMachine.SendEvent(States.Statue5);
        }

        public void StatueStates_Statue6()
        {
            _statueStates.StateMachine.SendEvent(States.Statue6);
        }

        public void StatueStates_Statue7()
        {
            _statueStates.StateMachine.SendEvent(States.Statue7);
        }

        public void StatueStates_Statue8()
        {
            _statueStates.StateMachine.SendEvent(States.Statue8);
        }

        public void StatueStates_Statue9()
        {
            _statueStates.StateMachine.SendEvent(States.Statue9);
        }

        public void StatueStates_Statue10()
        {
            _statueStates.StateMachine.SendEvent(States.Statue10);
        }

        public void StatueStates_Statue11()
        {
            _statueStates.StateMachine.SendEvent(States.Statue11);
        }

        public void StatueStates_Statue12()
        {
            _statueStates.StateMachine.SendEvent(States.Statue12);
        }

        /// <summary>
        /// Off and On for each statue sets-group node; the On events are the ones that
        /// _setsGroupCrownState runs.
        /// </summary>
        public void SetsGroup1_Off()
        {
            _setsGroup1.StateMachine.SendEvent(States.Off);
        }

        public void SetsGroup1_On()
        {
            _setsGroup1.StateMachine.SendEvent(States.On);
        }

        public void SetsGroup2_Off()
        {
            _setsGroup2.StateMachine.SendEvent(States.Off);
        }

        public void SetsGroup2_On()
        {
            _setsGroup2.StateMachine.SendEvent(States.On);
        }

        public void SetsGroup3_Off()
        {
            _setsGroup3.StateMachine.SendEvent(States.Off);
        }

        public void SetsGroup3_On()
        {
            _setsGroup3.StateMachine.SendEvent(States.On);
        }

        public void SetsGroup4_Off()
        {
            _setsGroup4.StateMachine.SendEvent(States.Off);
        }

        public void SetsGroup4_On()
        {
            _setsGroup4.StateMachine.SendEvent(States.On);
        }

        public void InfoBtn_Up()
        {
            _infoBtn.StateMachine.SendEvent(States.Up);
        }

        /// <summary>
        /// The closed-page overlay toggled by UpdateMainPageLockState and by the page change
        /// sequence.
        /// </summary>
        public void ClosedPage_Show()
        {
            _closedPage.StateMachine.SendEvent(States.Show);
        }

        public void ClosedPage_Hide()
        {
            _closedPage.StateMachine.SendEvent(States.Hide);
        }

        /// <summary>
        /// Lookup order matters here: each parent is bound before its children are searched inside
        /// it. For example, _contentStates is bound before _godStates, and _godStates before the
        /// slot nodes. Children with shared ids such as itemsCounter, groupBtn and tooltipHolder
        /// are told apart only because each search is scoped to one parent.
        /// base.InitializeComponents runs last, after every field here is set.
        /// </summary>
        protected override void InitializeComponents()
        {
            _scaleNode = _sceneObject.FindById<BoundsLayoutElementNode>("scaleNode");
            _swipeArea = _sceneObject.FindById<WidgetNode>("swipeArea");
            _contentStates = _scaleNode.FindById<ControlNode>("contentStates");
            _currentBg = _contentStates.FindById<ControlNode>("currentBg");
            _changingBg = _contentStates.FindById<ControlNode>("changingBg");
            _godStates = _contentStates.FindById<ControlNode>("godStates");
            _arrow_right = _contentStates.FindById<ButtonNode>("arrow_right");
            _arrow_left = _contentStates.FindById<ButtonNode>("arrow_left");
            _navDots = _contentStates.FindById<ControlNode>("navDots");
            _statueStates = _contentStates.FindById<ControlNode>("statueStates");
            _infoBtn = _contentStates.FindById<ButtonNode>("infoBtn");
            _closedPage = _contentStates.FindById<ControlNode>("closedPage");
            _starConverterHolder = _contentStates.FindById<ControlNode>("starConverterHolder");
            _slot4current = _godStates.FindById<ControlNode>("slot4current");
            _slot3current = _godStates.FindById<ControlNode>("slot3current");
            _slot2current = _godStates.FindById<ControlNode>("slot2current");
            _slot1current = _godStates.FindById<ControlNode>("slot1current");
            _pathButton = _godStates.FindById<ButtonNode>("pathButton");
            _dot1 = _navDots.FindById<ButtonNode>("dot1");
            _dot2 = _navDots.FindById<ButtonNode>("dot2");
            _dot3 = _navDots.FindById<ButtonNode>("dot3");
            _dot4 = _navDots.FindById<ButtonNode>("dot4");
            _lock1 = _navDots.FindById<ControlNode>("lock1");
            _lock2 = _navDots.FindById<ControlNode>("lock2");
            _lock3 = _navDots.FindById<ControlNode>("lock3");
            _lock4 = _navDots.FindById<ControlNode>("lock4");
            _setsGroup1 = _statueStates.FindById<ControlNode>("setsGroup1");
            _setsGroup2 = _statueStates.FindById<ControlNode>("setsGroup2");
            _setsGroup3 = _statueStates.FindById<ControlNode>("setsGroup3");
            _setsGroup4 = _statueStates.FindById<ControlNode>("setsGroup4");
            _tooltipHolder = _infoBtn.FindById<ContainerNode>("tooltipHolder");
            _indication = _pathButton.FindById<ControlNode>("indication");
            // Same id as _tooltipHolder, but searched under the path button, so it binds a
            // different node.
            _pathButtontooltipHolder = _pathButton.FindById<ContainerNode>("tooltipHolder");
            _slot4currentitemsCounter = _slot4current.FindById<BitmapTextNode>("itemsCounter");
            _slot3currentitemsCounter = _slot3current.FindById<BitmapTextNode>("itemsCounter");
            _slot2currentitemsCounter = _slot2current.FindById<BitmapTextNode>("itemsCounter");
            _slot1currentitemsCounter = _slot1current.FindById<BitmapTextNode>("itemsCounter");
            _slot4currentgroupBtn = _slot4current.FindById<ButtonNode>("groupBtn");
            _slot3currentgroupBtn = _slot3current.FindById<ButtonNode>("groupBtn");
            _slot2currentgroupBtn = _slot2current.FindById<ButtonNode>("groupBtn");
            _slot1currentgroupBtn = _slot1current.FindById<ButtonNode>("groupBtn");
            _slot4currentcounterStatesContainer = _slot4current.FindById<ControlNode>("counterStatesContainer");
            _slot3currentcounterStatesContainer = _slot3current.FindById<ControlNode>("counterStatesContainer");
            _slot2currentcounterStatesContainer = _slot2current.FindById<ControlNode>("counterStatesContainer");
            _slot1currentcounterStatesContainer = _slot1current.FindById<ControlNode>("counterStatesContainer");
            _slot4currentcompleteStatesContainer = _slot4current.FindById<ControlNode>("completeStatesContainer");
            _slot3currentcompleteStatesContainer = _slot3current.FindById<ControlNode>("completeStatesContainer");
            _slot2currentcompleteStatesContainer = _slot2current.FindById<ControlNode>("completeStatesContainer");
            _slot1currentcompleteStatesContainer = _slot1current.FindById<ControlNode>("completeStatesContainer");
            _slot4currentlockIndicator = _slot4current.FindById<ControlNode>("lockIndicator");
            _slot3currentlockIndicator = _slot3current.FindById<ControlNode>("lockIndicator");
            _slot2currentlockIndicator = _slot2current.FindById<ControlNode>("lockIndicator");
            _slot1currentlockIndicator = _slot1current.FindById<ControlNode>("lockIndicator");
            _slot3currentgodName = _slot3current.FindById<MultilineBitmapTextNode>("godName");
            _slot2currentgodName = _slot2current.FindById<MultilineBitmapTextNode>("godName");
            _slot1currentgodName = _slot1current.FindById<MultilineBitmapTextNode>("godName");
            _indicationTxt = _indication.FindById<BitmapTextNode>("indicationTxt");
            _slot4currentcounterStatesContainercounterNewItemsTxt = _slot4currentcounterStatesContainer.FindById<BitmapTextNode>("counterNewItemsTxt");
            _slot3currentcounterStatesContainercounterNewItemsTxt = _slot3currentcounterStatesContainer.FindById<BitmapTextNode>("counterNewItemsTxt");
            _slot2currentcounterStatesContainercounterNewItemsTxt = _slot2currentcounterStatesContainer.FindById<BitmapTextNode>("counterNewItemsTxt");
            _slot1currentcounterStatesContainercounterNewItemsTxt = _slot1currentcounterStatesContainer.FindById<BitmapTextNode>("counterNewItemsTxt");
            base.InitializeComponents();
        }

        /// <summary>
        /// Event names sent to node state machines. Each value is the exact string delivered to
        /// SendEvent, so changing a value here changes which scene event is triggered.
        /// </summary>
        public static class States
        {
            public const string Init = "init";
            public const string Hide = "hide";
            public const string Change = "change";
            public const string Changed = "changed";
            public const string SetBg1 = "setBg1";
            public const string SetBg2 = "setBg2";
            public const string SetBg3 = "setBg3";
            public const string SetBg4 = "setBg4";
            public const string Disappear = "disappear";
            public const string Appear = "appear";
            public const string Uncollected = "uncollected";
            public const string Collected = "collected";
            public const string SetsGroup1 = "setsGroup1";
            public const string SetsGroup2 = "setsGroup2";
            public const string SetsGroup3 = "setsGroup3";
            public const string SetsGroup4 = "setsGroup4";
            public const string Up = "up";
            public const string HideCounter = "hide_counter";
            public const string ShowCounter = "show_counter";
            public const string HideComplete = "hide_complete";
            public const string ShowComplete = "show_complete";
            public const string CouterComplete = "couter_complete";
            public const string Off = "off";
            public const string On = "on";
            public const string Static = "static";
            public const string Dis = "dis";
            public const string Empty = "empty";
            public const string Spins = "spins";
            public const string Page1 = "page1";
            public const string N1to2 = "1to2";
            public const string N2to1 = "2to1";
            public const string Page2 = "page2";
            public const string N2to3 = "2to3";
            public const string N3to2 = "3to2";
            public const string Page3 = "page3";
            public const string N3to4 = "3to4";
            public const string N4to3 = "4to3";
            public const string Page4 = "page4";
            public const string Lock = "lock";
            public const string Unlock = "unlock";
            public const string Statue0 = "statue0";
            public const string Statue1 = "statue1";
            public const string Statue2 = "statue2";
            public const string Statue3 = "statue3";
            public const string Statue4 = "statue4";
            public const string Statue5 = "statue5";
            public const string Statue6 = "statue6";
            public const string Statue7 = "statue7";
            public const string Statue8 = "statue8";
            public const string Statue9 = "statue9";
            public const string Statue10 = "statue10";
            public const string Statue11 = "statue11";
            public const string Statue12 = "statue12";
            public const string Show = "show";
        }
    }
}
