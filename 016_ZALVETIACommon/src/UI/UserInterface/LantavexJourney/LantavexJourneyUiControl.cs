/*
 * Drives an album page with four page groups, where each group has its own background, its own
 * hero image and three named slots, plus a fourth slot that also serves as the lock indicator for
 * a star converter. InitializeComponents finds every scene node by id, and OnInitialize then wires
 * button clicks and fills the base-class lookup lists and dictionaries. Later calls reach the
 * scene only through these tables. Each table entry sends one named event to a node's state
 * machine. List tables are indexed by a slot index starting at 0, and dictionary tables are keyed
 * by a page or group number from 1 to 4. Page changes run as two async sequences that report back
 * through OnPageShowed and OnHeroShowed.
 */
using ZALVETIA.Common.UI.UserInterface.CollectiblesCommon.Album;
using Evtero.Ext;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Layout;
using Evtero.Scene.V3.Widgets;
using System.Collections.Generic;
using Slots.Common.Scene.Resources;
using ZALVETIA.Common.UI.UserInterface.FourKingdoms;

namespace ZALVETIA.Common.UI.UserInterface.LantavexJourney
{
    /// <summary>
    /// Ties the class to its scene object. Almost every member below either holds a node from that
    /// scene or sends a fixed event string from States to one node's state machine, so this class
    /// keeps no album data of its own apart from the mini-game button flag.
    /// </summary>
    [SceneResource("LantavexJourney/Album/albumPage.object")]
    public class LantavexJourneyUiControl : AlbumUiControlBase, IGryphixIndicator, IInfoTooltipHolder
    {
        /// <summary>
        /// Maps a group number from 1 to 4 to the action that sends "unlock" to that group's lock
        /// node under the nav dots. It is filled in InitializeSlider and read only by
        /// UpdateSetGroupOpenState.
        /// </summary>
        private Dictionary<int, System.Action> _setsGroupLockIconState;
        /// <summary>
        /// Maps a page number to the action that puts the current background on that page's image.
        /// During a page change it is sent once with the old page and again with the new page after
        /// the disappear animation.
        /// </summary>
        private Dictionary<int, System.Action> _currentSetsGroupBackgrounds;
        /// <summary>
        /// Maps a page number to the action that sets the changing background, the layer that holds
        /// the incoming page's image once the disappear animation has finished.
        /// </summary>
        private Dictionary<int, System.Action> _changingSetsGroupBackgrounds;
        /// <summary>
        /// Despite the name, these entries switch the current hero node (_curentChar) to set 1 to
        /// 4, not a background. The changing version below does the same for _changingChar.
        /// </summary>
        private Dictionary<int, System.Action> _currentHeroGroupBackgrounds;
        private Dictionary<int, System.Action> _changingHeroGroupBackgrounds;
        /// <summary>
        /// Maps a group number to the three actions that retarget slots 1 to 3 at that group.
        /// SetupSetsGroup runs them in list order. Slot 4 is not in any of these lists, so a page
        /// change never retargets it.
        /// </summary>
        private Dictionary<int, List<System.Action>> _setsGroupAnimations;
        /// <summary>
        /// Each entry sends "uncollected" to the slot at the same index, counted from 0. It is
        /// paired with the base CollectedStates list in SetGroupCollectedState.
        /// </summary>
        private List<System.Action> _notCollectedState;
        /// <summary>
        /// Each entry sends "hide_complete" to the slot at the same index, counted from 0. It is
        /// the opposite of the base ShowCompleteBadge list.
        /// </summary>
        private List<System.Action> _notCompletedStateBadges;
        /// <summary>
        /// These four lists are only built so that _setsGroupAnimations can refer to them by group
        /// number. They are not read directly anywhere else.
        /// </summary>
        private List<System.Action> _group1SetsActions;
        private List<System.Action> _group2SetsActions;
        private List<System.Action> _group3SetsActions;
        private List<System.Action> _group4SetsActions;
        /// <summary>
        /// Holds the value given to SetButtonState. The path-button click handler reads this field
        /// when the click happens, so a later SetButtonState call changes what the next click
        /// passes to OnMiniGameClicked.
        /// </summary>
        private bool _miniGameButtonState;

        /// <summary>
        /// All node fields below are null until InitializeComponents runs. Each one is found by id
        /// under a parent found before it, so they mirror the scene tree: scaleNode, then
        /// contentStates, then godStates or navDots, then the slot nodes and their children.
        /// </summary>
        protected BoundsLayoutElementNode _scaleNode;
        protected WidgetNode _swipeArea;
        protected ControlNode _contentStates;
        protected ControlNode _currentBg;
        protected ControlNode _changingBg;
        protected ControlNode _curentChar;
        protected ControlNode _changingChar;
        protected ControlNode _godStates;
        protected ButtonNode _arrow_right;
        protected ButtonNode _arrow_left;
        protected ControlNode _navDots;
        protected ControlNode _closedPage;
        protected ControlNode _starConverterHolder;
        protected ControlNode _slot4current;
        protected ControlNode _slot3current;
        protected ControlNode _slot1current;
        protected ControlNode _slot2current;
        protected ButtonNode _pathButton;
        protected ButtonNode _dot1;
        protected ButtonNode _dot2;
        protected ButtonNode _dot3;
        protected ButtonNode _dot4;
        protected ControlNode _lock1;
        protected ControlNode _lock2;
        protected ControlNode _lock3;
        protected ControlNode _lock4;
        protected ControlNode _indication;
        /// <summary>
        /// The same tooltip container is handed out by GetTooltipHolder, GetMiniGameTooltipHolder
        /// and GetInfoTooltipHolder. It sits under the path button, so every tooltip shown through
        /// this page anchors there.
        /// </summary>
        protected ContainerNode _tooltipHolder;
        protected BitmapTextNode _slot4currentitemsCounter;
        protected BitmapTextNode _slot3currentitemsCounter;
        protected BitmapTextNode _slot1currentitemsCounter;
        protected BitmapTextNode _slot2currentitemsCounter;
        protected ButtonNode _slot4currentgroupBtn;
        protected ButtonNode _slot3currentgroupBtn;
        protected ButtonNode _slot1currentgroupBtn;
        protected ButtonNode _slot2currentgroupBtn;
        protected ControlNode _slot4currentcounterStatesContainer;
        protected ControlNode _slot3currentcounterStatesContainer;
        protected ControlNode _slot1currentcounterStatesContainer;
        protected ControlNode _slot2currentcounterStatesContainer;
        protected ControlNode _slot4currentcompleteStatesContainer;
        protected ControlNode _slot3currentcompleteStatesContainer;
        protected ControlNode _slot1currentcompleteStatesContainer;
        protected ControlNode _slot2currentcompleteStatesContainer;
        protected ControlNode _slot4currentlockIndicator;
        protected ControlNode _slot3currentlockIndicator;
        protected ControlNode _slot1currentlockIndicator;
        protected ControlNode _slot2currentlockIndicator;
        /// <summary>
        /// Only slots 1 to 3 have a god-name node. This is why SetNames holds three entries while
        /// every other per-slot list holds four.
        /// </summary>
        protected MultilineBitmapTextNode _slot3currentgodName;
        protected MultilineBitmapTextNode _slot1currentgodName;
        protected MultilineBitmapTextNode _slot2currentgodName;
        protected BitmapTextNode _indicationTxt;
        protected BitmapTextNode _slot4currentcounterStatesContainercounterNewItemsTxt;
        protected BitmapTextNode _slot3currentcounterStatesContainercounterNewItemsTxt;
        protected BitmapTextNode _slot1currentcounterStatesContainercounterNewItemsTxt;
        protected BitmapTextNode _slot2currentcounterStatesContainercounterNewItemsTxt;
        #region Constructors

        /// <summary>
        /// Only hands the root node to the base class. Node lookup and event wiring happen later,
        /// in InitializeComponents and OnInitialize.
        /// </summary>
        public LantavexJourneyUiControl(AbstractNode rootNode)
            : base(rootNode)
        {
        }

        #endregion
        #region Implementation of IInfoTooltipHolder

        public event System.Action InfoTooltipClick;

        #endregion

        /// <summary>
        /// Returns the starConverterHolder node found under contentStates. It is typed as
        /// ControlNode and returned where the base expects a ContainerNode.
        /// </summary>
        public override ContainerNode StarConverterTooltipHolder
        {
            get { return _starConverterHolder; }
        }

        protected override WidgetNode GetSwipeArea()
        {
            return _swipeArea;
        }

        protected override ContainerNode GetTooltipHolder()
        {
            return _tooltipHolder;
        }

        /// <summary>
        /// Needs InitializeComponents to have filled the node fields first, because it subscribes
        /// to click events on _arrow_right, _arrow_left, _pathButton and the slot and dot buttons.
        /// If they were still null, these subscriptions would throw.
        /// </summary>
        protected override void OnInitialize()
        {
            base.OnInitialize();
            InitializeGroupButtons();
            InitializeKingdomButtons();
            _arrow_right.Clicked += OnNextPageClicked;
            _arrow_left.Clicked += OnPrevPageClicked;
            // The lambda reads _miniGameButtonState each time it runs rather than copying it now.
            // For example, calling SetButtonState(false) after initialization makes the next click
            // call OnMiniGameClicked(false).
            _pathButton.Clicked += () => OnMiniGameClicked(_miniGameButtonState);
            // The table builders below only assign fields. They can run in any order relative to
            // each other, but they must all finish before any Show, Set or animation method is
            // called, because those methods index straight into these tables.
            InitializeKingdomsAnimation();
            InitializeNewCounters();
            InitializeItemsCounters();
            InitializeSetNames();
            InitializeCompleteStates();
            InitializeSlider();
            InitializePages();
        }

        /// <summary>
        /// An available converter turns slot 4's lock indicator "off", and an unavailable one
        /// leaves it "static". The animated "on" state is sent only by
        /// ShowStarConverterLockAnimation.
        /// </summary>
        public override void UpdateStarConvertorLockIcon(bool isStarConverterAvailable)
        {
            if (isStarConverterAvailable)
                Slot4currentlockIndicator_Off();
            else
                Slot4currentlockIndicator_Static();
        }

        /// <summary>
        /// Passes 1 to 4 to OnSetOnPageClicked, matching the visual slot numbers, while the
        /// per-slot lists in this class are indexed from 0.
        /// </summary>
        protected override void InitializeGroupButtons()
        {
            _slot1currentgroupBtn.Clicked += () => OnSetOnPageClicked(1);
            _slot2currentgroupBtn.Clicked += () => OnSetOnPageClicked(2);
            _slot3currentgroupBtn.Clicked += () => OnSetOnPageClicked(3);
            _slot4currentgroupBtn.Clicked += () => OnSetOnPageClicked(4);
        }

        /// <summary>
        /// Each nav dot reports its group number from 1 to 4. These are the same numbers used as
        /// keys in the background, hero and lock dictionaries.
        /// </summary>
        protected override void InitializeKingdomButtons()
        {
            _dot1.Clicked += () => OnSetsGroupClicked(1);
            _dot2.Clicked += () => OnSetsGroupClicked(2);
            _dot3.Clicked += () => OnSetsGroupClicked(3);
            _dot4.Clicked += () => OnSetsGroupClicked(4);
        }

        /// <summary>
        /// Holds three entries, so SetNameOfSetInternal accepts index 0, 1 or 2. Index 3 is out of
        /// range for this list.
        /// </summary>
        private void InitializeSetNames()
        {
            SetNames = new List<MultilineBitmapTextNode>() { _slot1currentgodName, _slot2currentgodName, _slot3currentgodName };
        }

        /// <summary>
        /// Builds three parallel lists that share index positions: index 0 is slot 1 and index 3 is
        /// slot 4. ShowNewItemsAmount, ShowNewItemsEnabledState and ShowNewItemsDisabledState each
        /// read one of them with the same setId.
        /// </summary>
        protected override void InitializeNewCounters()
        {
            NewCounterText = new List<BitmapTextNode>
                                 {
                                     _slot1currentcounterStatesContainercounterNewItemsTxt,
                                     _slot2currentcounterStatesContainercounterNewItemsTxt,
                                     _slot3currentcounterStatesContainercounterNewItemsTxt,
                                     _slot4currentcounterStatesContainercounterNewItemsTxt
                                 };
            NewCounterEnabledStates = new List<System.Action>
                           {
                                Slot1currentcounterStatesContainer_ShowCounter,
                                Slot2currentcounterStatesContainer_ShowCounter,
                                Slot3currentcounterStatesContainer_ShowCounter,
                                Slot4currentcounterStatesContainer_ShowCounter
                           };
            NewCounterDisabledStates = new List<System.Action>
                           {
                                Slot1currentcounterStatesContainer_HideCounter,
                                Slot2currentcounterStatesContainer_HideCounter,
                                Slot3currentcounterStatesContainer_HideCounter,
                                Slot4currentcounterStatesContainer_HideCounter
                           };
        }

        /// <summary>
        /// Index 0 is slot 1's items counter, up to index 3 for slot 4. It is read by
        /// SetItemsCountInternal.
        /// </summary>
        protected override void InitializeItemsCounters()
        {
            ItemCounts = new List<BitmapTextNode>()
                             {
                                 _slot1currentitemsCounter, _slot2currentitemsCounter, _slot3currentitemsCounter,
                                 _slot4currentitemsCounter
                             };
        }

        /// <summary>
        /// Builds five parallel four-entry lists, all indexed from 0 for slots 1 to 4. Collected
        /// and uncollected drive the slot node itself. The three badge lists drive that slot's
        /// complete-states container.
        /// </summary>
        protected override void InitializeCompleteStates()
        {
            CollectedStates = new List<System.Action>
                                  {
                                      Slot1current_Collected,
                                      Slot2current_Collected,
                                      Slot3current_Collected,
                                      Slot4current_Collected
                                  };
            _notCollectedState = new List<System.Action>
                                     {
                                         Slot1current_Uncollected,
                                         Slot2current_Uncollected,
                                         Slot3current_Uncollected,
                                         Slot4current_Uncollected
                                     };
            ShowCompleteBadge = new List<System.Action>
                                    {
                                        Slot1currentcompleteStatesContainer_ShowComplete,
                                        Slot2currentcompleteStatesContainer_ShowComplete,
                                        Slot3currentcompleteStatesContainer_ShowComplete,
                                        Slot4currentcompleteStatesContainer_ShowComplete,
                                    };
            _notCompletedStateBadges = new List<System.Action>
                                           {
                                               Slot1currentcompleteStatesContainer_HideComplete,
                                               Slot2currentcompleteStatesContainer_HideComplete,
                                               Slot3currentcompleteStatesContainer_HideComplete,
                                               Slot4currentcompleteStatesContainer_HideComplete,
                                           };
            // The event string sent here is spelled "couter_complete" in States. It must match the
            // event name in the scene exactly, so the spelling stays as it is.
            ShowCompleteWithNewBadges = new List<System.Action>
                                            {
                                                Slot1currentcompleteStatesContainer_CouterComplete,
                                                Slot2currentcompleteStatesContainer_CouterComplete,
                                                Slot3currentcompleteStatesContainer_CouterComplete,
                                                Slot4currentcompleteStatesContainer_CouterComplete,
                                            };
        }

        /// <summary>
        /// Page-transition animations for the nav dots are keyed by a two-digit number: the source
        /// page times ten plus the target page. For example, moving from page 2 to page 3 gives
        /// 2×10+3 = 23, which maps to NavDots_2to3.
        /// </summary>
        protected override void InitializeSlider()
        {
            // Only moves between neighbouring pages have entries. A key such as 13 (page 1 to page
            // 3) or 14 finds no entry in this dictionary.
            DotsAnimations = new Dictionary<int, System.Action>
                                 {
                                     {12, NavDots_1to2},
                                     {23, NavDots_2to3},
                                     {32, NavDots_3to2},
                                     {21, NavDots_2to1},
                                     {34, NavDots_3to4},
                                     {43, NavDots_4to3}
                                 };
            // Only unlock actions are stored, so the open-state update can unlock groups but has
            // no table entry for locking them again.
            _setsGroupLockIconState = new Dictionary<int, System.Action>
                                          {
                                              {1, Lock1_Unlock},
                                              {2, Lock2_Unlock},
                                              {3, Lock3_Unlock},
                                              {4, Lock4_Unlock}
                                          };

        }

        /// <summary>
        /// AlbumPages starts empty here. The four NavDotsStates entries snap the dots straight to
        /// one page, keyed 1 to 4, with no transition animation.
        /// </summary>
        protected override void InitializePages()
        {
            // Nothing in this class adds to AlbumPages, so any lookup in it finds no entry unless
            // code outside this class fills it.
            AlbumPages = new Dictionary<int, System.Action>();
            NavDotsStates = new Dictionary<int, System.Action>
                                {
                                   { 1, NavDots_Page1},
                                   { 2, NavDots_Page2},
                                   { 3, NavDots_Page3},
                                   { 4, NavDots_Page4},
                                };
        }

        /// <summary>
        /// Sends "on" to slot 4's lock indicator. UpdateStarConvertorLockIcon later replaces it
        /// with "off" or "static".
        /// </summary>
        public override void ShowStarConverterLockAnimation()
        {
            Slot4currentlockIndicator_On();
        }

        /// <summary>
        /// These four overrides only map the base's arrow requests onto "up" and "dis" events. They
        /// do not set the buttons' Disabled flag, so a "dis" arrow can still raise Clicked.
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
        /// setId is a position in NewCounterText, from 0 to 3, and the count is assigned as a
        /// number to the text renderer. For example, ShowNewItemsAmount(0, 5) puts 5 on slot 1's
        /// new-items counter.
        /// </summary>
        protected override void ShowNewItemsAmount(int setId, int count)
        {
            NewCounterText[setId].TextRenderer.Number = count;
        }

        protected override void ShowNewItemsEnabledState(int setId)
        {
            NewCounterEnabledStates[setId]();
        }

        protected override void ShowNewItemsDisabledState(int setId)
        {
            NewCounterDisabledStates[setId]();
        }

        /// <summary>
        /// Writes the caller's text unchanged into the items counter at index setId, from 0 to 3.
        /// Any formatting, such as a collected-of-total string, has to be done by the caller.
        /// </summary>
        protected override void SetItemsCountInternal(int setId, string text)
        {
            ItemCounts[setId].TextRenderer.Text = text;
        }

        /// <summary>
        /// Valid setId values are 0 to 2 only, because SetNames has no entry for slot 4.
        /// </summary>
        protected override void SetNameOfSetInternal(int setId, string text)
        {
            SetNames[setId].TextRenderer.Text = text;
        }

        /// <summary>
        /// Chooses between two parallel lists with the same index. For example,
        /// SetGroupCollectedState(2, false) runs Slot3current_Uncollected.
        /// </summary>
        protected override void SetGroupCollectedState(int setId, bool collected)
        {
            if (collected)
                CollectedStates[setId]();
            else 
                _notCollectedState[setId]();
        }

        /// <summary>
        /// This method and the two below choose one of three badge states for a slot's
        /// complete-states container: show_complete, hide_complete or couter_complete. The last one
        /// is sent when the set is complete and also has new items.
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
        /// Builds the group, background and hero tables that InitPageAnimation, ChangePageAnimation
        /// and HidePageAnimation look up by page number. Those methods therefore take page ids from
        /// 1 to 4 only.
        /// </summary>
        private void InitializeKingdomsAnimation()
        {
            // In every group list the order is slot 1, slot 2, slot 3, so SetupSetsGroup always
            // retargets the slots in that order.
            _group1SetsActions = new List<System.Action>
                                     {
                                         Slot1current_SetsGroup1,
                                         Slot2current_SetsGroup1,
                                         Slot3current_SetsGroup1
                                     };
            _group2SetsActions = new List<System.Action>
                                     {
                                         Slot1current_SetsGroup2,
                                         Slot2current_SetsGroup2,
                                         Slot3current_SetsGroup2
                                     };
            _group3SetsActions = new List<System.Action>
                                     {
                                         Slot1current_SetsGroup3,
                                         Slot2current_SetsGroup3,
                                         Slot3current_SetsGroup3
                                     };
            _group4SetsActions = new List<System.Action>
                                     {
                                         Slot1current_SetsGroup4,
                                         Slot2current_SetsGroup4,
                                         Slot3current_SetsGroup4
                                     };
            // The dictionary keeps references to the four lists built above, so it does not copy
            // them, and the group number is the same as the page number.
            _setsGroupAnimations = new Dictionary<int, List<System.Action>>
                                       {
                                           {1, _group1SetsActions},
                                           {2, _group2SetsActions},
                                           {3, _group3SetsActions},
                                           {4, _group4SetsActions}
                                       };
            // The current and changing layers each get their own table even though both send the
            // same setBg events, because each table targets a different node.
            _currentSetsGroupBackgrounds = new Dictionary<int, System.Action>
                                      {
                                          {1, CurrentBg_SetBg1},
                                          {2, CurrentBg_SetBg2},
                                          {3, CurrentBg_SetBg3},
                                          {4, CurrentBg_SetBg4}
                                      };
            _changingSetsGroupBackgrounds = new Dictionary<int, System.Action>
                                       {
                                           {1, ChangingBg_SetBg1},
                                           {2, ChangingBg_SetBg2},
                                           {3, ChangingBg_SetBg3},
                                           {4, ChangingBg_SetBg4}
                                       };
            _currentHeroGroupBackgrounds = new Dictionary<int, System.Action>
                                      {
                                          {1, CurentChar_Set1},
                                          {2, CurentChar_Set2},
                                          {3, CurentChar_Set3},
                                          {4, CurentChar_Set4}
                                      };
            _changingHeroGroupBackgrounds = new Dictionary<int, System.Action>
                                       {
                                           {1, ChangingChar_Set1},
                                           {2, ChangingChar_Set2},
                                           {3, ChangingChar_Set3},
                                           {4, ChangingChar_Set4}
                                       };
        }

        /// <summary>
        /// An open group hides the closed-page overlay, and a closed group shows it.
        /// ChangePageAnimation calls this with true at the start of every page change.
        /// </summary>
        public override void UpdateMainPageLockState(bool isSetsGroupOpen)
        {
            if (isSetsGroupOpen)
                ClosedPage_Hide();
            else
                ClosedPage_Show();
        }

        /// <summary>
        /// Sends "open" or "closed" to the current hero node. The changing hero node gets the same
        /// pair of events through CheckCharState during a page change.
        /// </summary>
        public override void UpdateHeroLockState(bool isSetsGroupOpen)
        {
            if (isSetsGroupOpen)
                CurentChar_Open();
            else
                CurentChar_Closed();
        }

        /// <summary>
        /// Disabling sends the "dis" visual state as well as blocking input. Enabling clears
        /// Disabled and sends the "up" visual state.
        /// </summary>
        public override void SetMiniGameButtonState(bool enabled)
        {
            // Unlike SetButtonState, this method changes the button's Disabled flag. It does not
            // touch _miniGameButtonState, so the value later passed to OnMiniGameClicked comes
            // only from SetButtonState.
            if (enabled)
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
        /// Only unlocks the listed groups. Groups that are not listed keep whatever lock state they
        /// had. An empty list changes nothing, and a repeated id sends "unlock" again.
        /// </summary>
        public override void UpdateSetsGroupOpenState(List<int> groupIds)
        {
            foreach (var groupId in groupIds)
            {
                UpdateSetGroupOpenState(groupId);
            }
        }

        /// <summary>
        /// groupId must be 1 to 4. Any other id is not a key in _setsGroupLockIconState, and the
        /// dictionary indexer throws KeyNotFoundException.
        /// </summary>
        private void UpdateSetGroupOpenState(int groupId)
        {
            _setsGroupLockIconState[groupId]();
        }

        /// <summary>
        /// Shows a page with no transition. It sets the current background and hero to the page,
        /// retargets slots 1 to 3 to the page's group, and then sends "init" to contentStates. For
        /// page 2 it sends setBg2, set2 and setsGroup2 to the three slots, and then init.
        /// </summary>
        public override void InitPageAnimation(int currentPageId)
        {
            _currentSetsGroupBackgrounds[currentPageId]();
            _currentHeroGroupBackgrounds[currentPageId]();
            SetupSetsGroup(currentPageId);
            ContentStates_Init();
        }

        /// <summary>
        /// Runs the page's three slot actions one after another. The page id must be a key from 1
        /// to 4.
        /// </summary>
        private void SetupSetsGroup(int currentPageId)
        {
            foreach (var animationAction in _setsGroupAnimations[currentPageId])
            {
                animationAction();
            }
        }

        /// <summary>
        /// Returns before either animation finishes. Each async void helper runs up to its first
        /// await and then hands control back. The page sequence ends with OnPageShowed and the hero
        /// sequence ends with OnHeroShowed, and the two can complete in either order.
        /// </summary>
        public override void ChangePageAnimation(int currentPageId, int nextPageId, bool isNextSetsGroupOpened)
        {
            _currentSetsGroupBackgrounds[currentPageId]();
            // Starting this before the hero steps means the closed-page overlay is hidden and the
            // "disappear" animation has already been posted by the time the hero swap begins.
            FinishDisappearPageAnimation(nextPageId);

            _currentHeroGroupBackgrounds[currentPageId]();
            // By the time this runs, the current hero was just set back to the old page on the
            // line above. The new page's hero is loaded into the changing node, and the current
            // node is only switched after the "change" animation completes.
            FinishIconAnimation(nextPageId, isNextSetsGroupOpened);
        }

        /// <summary>
        /// Handles the background and slots during a page change. It hides the lock overlay, plays
        /// "disappear" on godStates, swaps both background layers to the next page, retargets the
        /// slots, and then reports completion.
        /// </summary>
        private async void FinishDisappearPageAnimation(int nextPageId)
        {
            UpdateMainPageLockState(true);
            // The string posted here has the same value as States.Disappear. The following steps
            // wait for the state machine to finish, so the slots and backgrounds change only after
            // the old content has gone.
            await _godStates.PostStateMachineEventAsync("disappear");

            // Sets the changing background first and then the current background, so both layers
            // show the next page before OnPageShowed is called.
            _changingSetsGroupBackgrounds[nextPageId]();
            _currentSetsGroupBackgrounds[nextPageId]();
            SetupSetsGroup(nextPageId);

            // Signals the base class that the new page's slots and backgrounds are in place. It is
            // reached only after the awaited disappear event completes.
            OnPageShowed();
        }

        /// <summary>
        /// Handles the hero during a page change. The incoming hero is prepared on the changing
        /// node with its open or closed look, then "change" is played on contentStates, and then
        /// the current node is switched to the new page.
        /// </summary>
        private async void FinishIconAnimation(int nextPageId, bool isNextSetsGroupOpened)
        {
            _changingHeroGroupBackgrounds[nextPageId]();
            // Must come before the "change" event so that the incoming hero already shows as open
            // or closed while the transition plays.
            CheckCharState(isNextSetsGroupOpened);
            // Posted to contentStates, not to a hero node, so this transition animates the whole
            // content while the two hero nodes are swapped.
            await _contentStates.PostStateMachineEventAsync("change");
            _currentHeroGroupBackgrounds[nextPageId]();

            OnHeroShowed();
        }

        /// <summary>
        /// Applies open or closed to the incoming hero only. The current hero is set through
        /// UpdateHeroLockState.
        /// </summary>
        private void CheckCharState(bool isNextSetsGroupOpened)
        {
            if (isNextSetsGroupOpened)
                ChangingChar_Open();
            else
                ChangingChar_Closed();
        }

        /// <summary>
        /// Sets the current background and hero to the page and sends "hide" to contentStates.
        /// Unlike InitPageAnimation, it leaves the slots' group state unchanged.
        /// </summary>
        public override void HidePageAnimation(int currentPageId)
        {
            _currentSetsGroupBackgrounds[currentPageId]();
            _currentHeroGroupBackgrounds[currentPageId]();
            ContentStates_Hide();
        }

        /// <summary>
        /// Switches the indication node to its "spins" state and then writes the count text.
        /// SetEmptySpinCount switches to "empty" and does not change the text.
        /// </summary>
        public void SetSpinCount(int count)
        {
            Indication_Spins();
            SetIndicationText(count);
        }

        /// <summary>
        /// Stores the flag that the path-button click passes on. On false it also sends the "dis"
        /// visual state without setting Disabled. On true it sends no visual event, so a button
        /// left in "dis" stays that way until SetMiniGameButtonState(true) or PathButton_Up runs.
        /// </summary>
        public void SetButtonState(bool isEnabled)
        {
            _miniGameButtonState = isEnabled;
            if (!isEnabled)
                PathButton_Dis();
        }

        /// <summary>
        /// Returns the same node as GetTooltipHolder and GetInfoTooltipHolder.
        /// </summary>
        public ContainerNode GetMiniGameTooltipHolder()
        {
            return _tooltipHolder;
        }

        public void SetEmptySpinCount()
        {
            Indication_Empty();
        }

        /// <summary>
        /// Formats the count followed by a word: 1 gives "1 Spin", and 0 or 3 give "0 Spins" or "3
        /// Spins". Only exactly 1 uses the singular form.
        /// </summary>
        private void SetIndicationText(int count)
        {
            var spins = count == 1 ? "Spin" : "Spins";
            _indicationTxt.TextRenderer.Text = string.Format("{0} {1}",count,spins);
        }

        public ContainerNode GetInfoTooltipHolder()
        {
            return _tooltipHolder;
        }
        /// <summary>
        /// Event names sent to the scene's state machines. They are matched by exact string,
        /// including spellings such as "couter_complete", so changing a value here changes which
        /// event the scene receives. N1to2 and the other N entries are the nav-dot transition
        /// events.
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
            public const string Set1 = "set1";
            public const string Set2 = "set2";
            public const string Set3 = "set3";
            public const string Set4 = "set4";
            public const string Open = "open";
            public const string Closed = "closed";
            public const string OutPlay = "outPlay";
            public const string InPlay = "inPlay";
            public const string VideoStop = "videoStop";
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
            public const string Show = "show";
        }
        /// <summary>
        /// Content-level events. Init and hide are sent by the page methods, change is posted
        /// directly as a string during page changes, and ContentStates_Changed is not called
        /// anywhere else in this class.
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
        /// Each method sends one setBg event to the current background node. They are reached
        /// through _currentSetsGroupBackgrounds by page number.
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
        /// The same four background events sent to the changing layer. During a page change the
        /// changing layer gets the next page first, then the current layer gets it too.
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
        /// Selects which hero the current hero node shows. These are reached through
        /// _currentHeroGroupBackgrounds, while open and closed come from UpdateHeroLockState.
        /// </summary>
        public void CurentChar_Set1()
        {
            _curentChar.StateMachine.SendEvent(States.Set1);
        }

        public void CurentChar_Set2()
        {
            _curentChar.StateMachine.SendEvent(States.Set2);
        }

        public void CurentChar_Set3()
        {
            _curentChar.StateMachine.SendEvent(States.Set3);
        }

        public void CurentChar_Set4()
        {
            _curentChar.StateMachine.SendEvent(States.Set4);
        }

        public void CurentChar_Open()
        {
            _curentChar.StateMachine.SendEvent(States.Open);
        }

        public void CurentChar_Closed()
        {
            _curentChar.StateMachine.SendEvent(States.Closed);
        }

        public void CurentChar_OutPlay()
        {
            _curentChar.StateMachine.SendEvent(States.OutPlay);
        }

        public void CurentChar_InPlay()
        {
            _curentChar.StateMachine.SendEvent(States.InPlay);
        }

        /// <summary>
        /// Changing-node counterparts of the current-hero events. During a page change,
        /// ChangePageAnimation sends the set event and CheckCharState sends open or closed, both
        /// before "change" is posted.
        /// </summary>
        public void ChangingChar_Set1()
        {
            _changingChar.StateMachine.SendEvent(States.Set1);
        }

        public void ChangingChar_Set2()
        {
            _changingChar.StateMachine.SendEvent(States.Set2);
        }

        public void ChangingChar_Set3()
        {
            _changingChar.StateMachine.SendEvent(States.Set3);
        }

        public void ChangingChar_Set4()
        {
            _changingChar.StateMachine.SendEvent(States.Set4);
        }

        public void ChangingChar_Open()
        {
            _changingChar.StateMachine.SendEvent(States.Open);
        }

        public void ChangingChar_Closed()
        {
            _changingChar.StateMachine.SendEvent(States.Closed);
        }

        public void ChangingChar_OutPlay()
        {
            _changingChar.StateMachine.SendEvent(States.OutPlay);
        }

        public void ChangingChar_InPlay()
        {
            _changingChar.StateMachine.SendEvent(States.InPlay);
        }

        public void ChangingChar_VideoStop()
        {
            _changingChar.StateMachine.SendEvent(States.VideoStop);
        }

        /// <summary>
        /// Direct senders for godStates events. The page change uses PostStateMachineEventAsync
        /// with "disappear" instead of GodStates_Disappear, so that it can wait for the animation
        /// to finish.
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
        /// Slot 4 receives collected or uncollected events, badge and counter events and
        /// lock-indicator events like the other slots. Its SetsGroup methods, however, are not in
        /// any _setsGroupAnimations list.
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

        /// <summary>
        /// Slot 4's lock indicator shows the star converter lock: off when it is available, static
        /// when it is not, and on for the lock animation.
        /// </summary>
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
        /// Slot 3's events, which follow the same pattern as slot 4's. Its SetsGroup methods are
        /// the third entry in each group list.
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
        /// Visual-state events for the path button. Only SetMiniGameButtonState also changes the
        /// Disabled flag that stops input.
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
        /// The indication node sits under the path button and carries the spin-count text, which is
        /// shown by SetSpinCount and cleared by SetEmptySpinCount.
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
        /// Visual states for the page arrows, selected by the base through the four ShowArrow
        /// overrides.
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
        /// Page events snap the dots to one page, and the NtoM events animate between neighbouring
        /// pages. They are reached through NavDotsStates and DotsAnimations.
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
        /// These send only the "up" visual state to a nav dot. Clicks on the dots are wired
        /// separately in InitializeKingdomButtons.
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
        /// Each group's lock node has a lock and an unlock sender. UpdateSetGroupOpenState uses
        /// only the unlock ones, through _setsGroupLockIconState.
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
        /// Shows or hides the overlay for a closed group, as chosen by UpdateMainPageLockState.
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
        /// Lookups run from the root down to the leaves, so each parent must already be assigned
        /// before its children are searched for. Moving a line above the line that assigns its
        /// parent would make that call run on a null node.
        /// </summary>
        protected override void InitializeComponents()
        {
            // scaleNode and swipeArea are searched from the scene object itself. Every later node
            // is found under one of the fields found before it.
            _scaleNode = _sceneObject.FindById<BoundsLayoutElementNode>("scaleNode");
            _swipeArea = _sceneObject.FindById<WidgetNode>("swipeArea");
            // contentStates is the parent of the backgrounds, heroes, godStates, arrows, nav dots,
            // closed page and star converter holder.
            _contentStates = _scaleNode.FindById<ControlNode>("contentStates");
            _currentBg = _contentStates.FindById<ControlNode>("currentBg");
            _changingBg = _contentStates.FindById<ControlNode>("changingBg");
            _curentChar = _contentStates.FindById<ControlNode>("curentChar");
            _changingChar = _contentStates.FindById<ControlNode>("changingChar");
            _godStates = _contentStates.FindById<ControlNode>("godStates");
            _arrow_right = _contentStates.FindById<ButtonNode>("arrow_right");
            _arrow_left = _contentStates.FindById<ButtonNode>("arrow_left");
            _navDots = _contentStates.FindById<ControlNode>("navDots");
            _closedPage = _contentStates.FindById<ControlNode>("closedPage");
            _starConverterHolder = _contentStates.FindById<ControlNode>("starConverterHolder");
            // The four slots and the path button are searched under godStates, which is why the
            // "disappear" event posted to godStates animates all of them together.
            _slot4current = _godStates.FindById<ControlNode>("slot4current");
            _slot3current = _godStates.FindById<ControlNode>("slot3current");
            _slot1current = _godStates.FindById<ControlNode>("slot1current");
            _slot2current = _godStates.FindById<ControlNode>("slot2current");
            _pathButton = _godStates.FindById<ButtonNode>("pathButton");
            _dot1 = _navDots.FindById<ButtonNode>("dot1");
            _dot2 = _navDots.FindById<ButtonNode>("dot2");
            _dot3 = _navDots.FindById<ButtonNode>("dot3");
            _dot4 = _navDots.FindById<ButtonNode>("dot4");
            _lock1 = _navDots.FindById<ControlNode>("lock1");
            _lock2 = _navDots.FindById<ControlNode>("lock2");
            _lock3 = _navDots.FindById<ControlNode>("lock3");
            _lock4 = _navDots.FindById<ControlNode>("lock4");
            // The indication text and the shared tooltip holder both sit inside the path button.
            _indication = _pathButton.FindById<ControlNode>("indication");
            _tooltipHolder = _pathButton.FindById<ContainerNode>("tooltipHolder");
            // Each slot has child nodes with the same ids ("itemsCounter", "groupBtn" and so on).
            // Searching under the slot's own node is what tells the four slots' children apart.
            _slot4currentitemsCounter = _slot4current.FindById<BitmapTextNode>("itemsCounter");
            _slot3currentitemsCounter = _slot3current.FindById<BitmapTextNode>("itemsCounter");
            _slot1currentitemsCounter = _slot1current.FindById<BitmapTextNode>("itemsCounter");
            _slot2currentitemsCounter = _slot2current.FindById<BitmapTextNode>("itemsCounter");
            _slot4currentgroupBtn = _slot4current.FindById<ButtonNode>("groupBtn");
            _slot3currentgroupBtn = _slot3current.FindById<ButtonNode>("groupBtn");
            _slot1currentgroupBtn = _slot1current.FindById<ButtonNode>("groupBtn");
            _slot2currentgroupBtn = _slot2current.FindById<ButtonNode>("groupBtn");
            _slot4currentcounterStatesContainer = _slot4current.FindById<ControlNode>("counterStatesContainer");
            _slot3currentcounterStatesContainer = _slot3current.FindById<ControlNode>("counterStatesContainer");
            _slot1currentcounterStatesContainer = _slot1current.FindById<ControlNode>("counterStatesContainer");
            _slot2currentcounterStatesContainer = _slot2current.FindById<ControlNode>("counterStatesContainer");
            _slot4currentcompleteStatesContainer = _slot4current.FindById<ControlNode>("completeStatesContainer");
            _slot3currentcompleteStatesContainer = _slot3current.FindById<ControlNode>("completeStatesContainer");
            _slot1currentcompleteStatesContainer = _slot1current.FindById<ControlNode>("completeStatesContainer");
            _slot2currentcompleteStatesContainer = _slot2current.FindById<ControlNode>("completeStatesContainer");
            _slot4currentlockIndicator = _slot4current.FindById<ControlNode>("lockIndicator");
            _slot3currentlockIndicator = _slot3current.FindById<ControlNode>("lockIndicator");
            _slot1currentlockIndicator = _slot1current.FindById<ControlNode>("lockIndicator");
            _slot2currentlockIndicator = _slot2current.FindById<ControlNode>("lockIndicator");
            _slot3currentgodName = _slot3current.FindById<MultilineBitmapTextNode>("godName");
            _slot1currentgodName = _slot1current.FindById<MultilineBitmapTextNode>("godName");
            _slot2currentgodName = _slot2current.FindById<MultilineBitmapTextNode>("godName");
            // The spin-count text is found under the indication node, which makes it a grandchild
            // of the path button.
            _indicationTxt = _indication.FindById<BitmapTextNode>("indicationTxt");
            // Each new-items text is searched under its slot's counter container rather than under
            // the slot, so the counter container for that slot must be assigned first.
            _slot4currentcounterStatesContainercounterNewItemsTxt = _slot4currentcounterStatesContainer.FindById<BitmapTextNode>("counterNewItemsTxt");
            _slot3currentcounterStatesContainercounterNewItemsTxt = _slot3currentcounterStatesContainer.FindById<BitmapTextNode>("counterNewItemsTxt");
            _slot1currentcounterStatesContainercounterNewItemsTxt = _slot1currentcounterStatesContainer.FindById<BitmapTextNode>("counterNewItemsTxt");
            _slot2currentcounterStatesContainercounterNewItemsTxt = _slot2currentcounterStatesContainer.FindById<BitmapTextNode>("counterNewItemsTxt");
            // Runs after every field above is assigned, so anything the base does at this point
            // can already use the node fields.
            base.InitializeComponents();
        }
    }
}
