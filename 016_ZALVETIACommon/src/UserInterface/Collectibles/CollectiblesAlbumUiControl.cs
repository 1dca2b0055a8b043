// Generated with Nodes.tt

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZALVETIA.Common.Model.Collectibles.Models;
using Evtero;
using Evtero.Ext;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Evtero.Fsm;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UserInterface.Collectibles {
    /// <summary>
    /// The album scene; every id in InitializeComponents is looked up in it, and the nested lookups
    /// must match its tree.
    /// </summary>
    [SceneResource("Collectibles/Album/sceneAlbum.object")]
    public class CollectiblesAlbumUiControl : UiControl {
        /// <summary>
        /// Part containers ordered by numeric suffix, so index i holds _partsStatesContainer{i} and
        /// stands for the group whose SetId is i + 1; it is filled in OnInitialize and is null
        /// until then.
        /// </summary>
        private List<AbstractNode> _machinePartList;
        /// <summary>
        /// Page id last passed to SetNavigationArrowsState; the up click handler reads it to decide
        /// whether to dismiss the arrows.
        /// </summary>
        private int _lastPageId;
        /// <summary>
        /// Guards against attaching the arrow click handlers twice, which would raise
        /// UpButtonPressed or DownButtonPressed twice per click; set by SubscribeOnNavigationArrows
        /// and cleared only by HideArrows.
        /// </summary>
        private bool _isSubscribedOnArrowsClick;
        /// <summary>
        /// Node that plays the map transitions and is the parent of partsContainer.
        /// </summary>
        protected ControlNode _mapAnim;
        protected ControlNode _albumNavigationButtonsContainer;
        protected ControlNode _albumPageHolder;
        protected WidgetNode _swipeArea;
        protected RenderStatesNode _partsContainer;
        protected ButtonNode _albumNavigationButtonUp;
        protected ButtonNode _albumNavigationButtonDown;
        /// <summary>
        /// Declared out of numeric order; _machinePartList lists them 0 to 14, and that list order
        /// is what maps each one to a set id.
        /// </summary>
        protected ControlNode _partsStatesContainer0;
        protected ControlNode _partsStatesContainer7;
        protected ControlNode _partsStatesContainer10;
        protected ControlNode _partsStatesContainer8;
        protected ControlNode _partsStatesContainer3;
        protected ControlNode _partsStatesContainer5;
        protected ControlNode _partsStatesContainer1;
        protected ControlNode _partsStatesContainer13;
        protected ControlNode _partsStatesContainer4;
        protected ControlNode _partsStatesContainer9;
        protected ControlNode _partsStatesContainer2;
        protected ControlNode _partsStatesContainer11;
        protected ControlNode _partsStatesContainer14;
        protected ControlNode _partsStatesContainer12;
        protected ControlNode _partsStatesContainer6;

        /// <summary>
        /// Exposed as is; this class does nothing else with the page holder.
        /// </summary>
        public ControlNode AlbumPageHolder {
            get { return _albumPageHolder; }
        }

        public WidgetNode SwipeArea {
            get { return _swipeArea; }
        }

        
        /* start_declarations_excluded_from_generation */
        public event Action UpButtonPressed;
        /// <summary>
        /// Raised on each down-arrow click while the click handler is attached; DismissArrowButtons
        /// clears it together with UpButtonPressed, so subscribers must re-attach after a
        /// dismissal.
        /// </summary>
        public event Action DownButtonPressed;
        /// <summary>
        /// Raised once per DismissArrowButtons call and never cleared, unlike the two button
        /// events.
        /// </summary>
        public event Action ArrowsWasShown;
        /* end_declarations_excluded_from_generation */
        
        public CollectiblesAlbumUiControl (AbstractNode node) : base(node) {
            /* start_constructor_excluded_from_generation */
            /* end_constructor_excluded_from_generation */
        }

        /// <summary>
        /// Needs OnInitialize to have run, since _machinePartList is read here. Marks collected
        /// parts, then attaches the arrow handlers unless the arrows were already shown or the
        /// handlers are attached. Example: albumArrowsWasShown true leaves the handlers unattached
        /// here, though a later SetNavigationArrowsState still attaches them.
        /// </summary>
        public void Initialize(List<CollectedGroupInfo> groupsInfo, bool albumArrowsWasShown) {
            SetMachinePartCollectedStates(groupsInfo);
            // Both conditions must hold: a player who already saw the arrows gets no handlers
            // here, and a repeat Initialize call with handlers attached adds none.
            if (!albumArrowsWasShown && !_isSubscribedOnArrowsClick) {
                SubscribeOnNavigationArrows();
            }
        }

        /// <summary>
        /// Always ensures the click handlers are attached, whatever albumArrowsWasShown was at
        /// Initialize. Page 1 shows only the up arrow, page 2 both and page 3 only the down arrow;
        /// any other id, such as 4, sends no event to the arrow container.
        /// </summary>
        public void SetNavigationArrowsState(int albumPageId) {
            // Stored before the switch, so the up handler sees the page even when the id matches
            // no case.
            _lastPageId = albumPageId;
            if (!_isSubscribedOnArrowsClick) {
                SubscribeOnNavigationArrows();
            }
            switch (albumPageId) {
                case 1:
                    AlbumNavigationButtonsContainer_ShowUp();
                    break;
                case 2:
                    AlbumNavigationButtonsContainer_ShowAll();
                    break;
                case 3:
                    AlbumNavigationButtonsContainer_ShowDown();
                    break;
            }
        }
        
        /// <summary>
        /// Hides the arrows and detaches both click handlers, resetting the guard so the next
        /// Initialize or SetNavigationArrowsState can attach them again; the button events keep
        /// their subscribers.
        /// </summary>
        public void HideArrows() {
            AlbumNavigationButtonsContainer_HideAll();
            // Removing a handler that is not attached has no effect, so a second HideArrows call
            // only resends the hide event.
            _albumNavigationButtonDown.Clicked -= AlbumNavigationButtonDownOnClicked;
            _albumNavigationButtonUp.Clicked -= AlbumNavigationButtonUpOnClicked;
            _isSubscribedOnArrowsClick = false;
        }
        
        /// <summary>
        /// Posts the same event as MapAnim_Map3to4 but through PostStateMachineEventAsync,
        /// returning its task so a caller can await it.
        /// </summary>
        public Task MapAnimationFrom3To4() {
            return _mapAnim.PostStateMachineEventAsync(States.Map3to4);
        }

        /// <summary>
        /// Only called while the guard is false; calling it otherwise would attach each handler a
        /// second time.
        /// </summary>
        private void SubscribeOnNavigationArrows() {
            _albumNavigationButtonDown.Clicked += AlbumNavigationButtonDownOnClicked;
            _albumNavigationButtonUp.Clicked += AlbumNavigationButtonUpOnClicked;
            _isSubscribedOnArrowsClick = true;
        }

        private void AlbumNavigationButtonUpOnClicked() {
            UpButtonPressed?.Invoke();
            // On page 2 an up press ends the arrow hint: the event is raised first, then
            // DismissArrowButtons drops the subscribers and hides the arrows. Example: page 2, up
            // clicked, UpButtonPressed handlers run once, then both button events become null.
            if (_lastPageId == 2) {
                DismissArrowButtons();
            }
        }

        /// <summary>
        /// Raises the event only; unlike the up handler it never dismisses the arrows.
        /// </summary>
        private void AlbumNavigationButtonDownOnClicked() {
            DownButtonPressed?.Invoke();
        }
        
        /// <summary>
        /// Clears the subscribers of both button events, raises ArrowsWasShown and hides the
        /// arrows, but leaves the click handlers attached and the guard set; later clicks then
        /// raise events with no subscribers unless new ones are added.
        /// </summary>
        public void DismissArrowButtons() {
            // Assigning null is allowed because the events are declared in this class, and it
            // drops every subscriber at once.
            UpButtonPressed = null;
            DownButtonPressed = null;
            ArrowsWasShown?.Invoke();
            AlbumNavigationButtonsContainer_HideAll();
        }

        /// <summary>
        /// For each container index i, takes the first group with SetId i + 1 and posts Collected
        /// when that group is collected. Example: a collected group with SetId 3 posts to
        /// _partsStatesContainer2. A missing or uncollected group posts nothing, duplicate SetIds
        /// use the first match, SetIds outside 1 to 15 are ignored, and a null list throws.
        /// </summary>
        private void SetMachinePartCollectedStates(List<CollectedGroupInfo> groupsInfo) {
            for (var i = 0; i < _machinePartList.Count; i++) {
                // FirstOrDefault scans the whole list per index, so the loop costs 15 times the
                // group count.
                var currentInfo = groupsInfo.FirstOrDefault(g => g.SetId == i + 1);
                if (currentInfo != null && currentInfo.IsGroupCollected) {
                    _machinePartList[i].PostStateMachineEvent(States.Collected);
                }
            }
        }

        /// <summary>
        /// Builds _machinePartList after the base call; its order, not the field declaration order,
        /// ties each container to a set id.
        /// </summary>
        protected override void OnInitialize() {
            base.OnInitialize();
            /* start_on_initialize_excluded_from_generation_before */
            _machinePartList = new List<AbstractNode> {
                _partsStatesContainer0,
                _partsStatesContainer1,
                _partsStatesContainer2,
                _partsStatesContainer3,
                _partsStatesContainer4,
                _partsStatesContainer5,
                _partsStatesContainer6,
                _partsStatesContainer7,
                _partsStatesContainer8,
                _partsStatesContainer9,
                _partsStatesContainer10,
                _partsStatesContainer11,
                _partsStatesContainer12,
                _partsStatesContainer13,
                _partsStatesContainer14
            };
            /* end_on_initialize_excluded_from_generation_before */

            /* start_on_initialize_excluded_from_generation_after */
            /* end_on_initialize_excluded_from_generation_after */
        }

        #region States

        /// <summary>
        /// Event names for all album nodes; the state machines of mapAnim, the part containers, the
        /// arrow container and the arrow buttons share this single list.
        /// </summary>
        public static class States {
            public const string In = "in";
            public const string Map1to2 = "map_1to2";
            public const string Map2to3 = "map_2to3";
            public const string Map3to2 = "map_3to2";
            public const string Map2to1 = "map_2to1";
            public const string Map3to4 = "map_3to4";
            public const string Map4to3 = "map_4to3";
            public const string InFor4Page = "in_for_4_page";
            public const string Default = "default";
            public const string NoCollected = "noCollected";
            public const string Collected = "collected";
            public const string HideAll = "hideAll";
            public const string ShowAll = "showAll";
            public const string ShowUp = "showUp";
            public const string ShowDown = "showDown";
            public const string Up = "up";
        }

        #endregion States

        #region Commands

        /// <summary>
        /// The MapAnim commands send through StateMachine.SendEvent and return nothing, unlike
        /// MapAnimationFrom3To4.
        /// </summary>
        public void MapAnim_In() {
            _mapAnim.StateMachine.SendEvent(States.In);
        }

        public void MapAnim_Map1to2() {
            _mapAnim.StateMachine.SendEvent(States.Map1to2);
        }

        public void MapAnim_Map2to3() {
            _mapAnim.StateMachine.SendEvent(States.Map2to3);
        }

        public void MapAnim_Map3to2() {
            _mapAnim.StateMachine.SendEvent(States.Map3to2);
        }

        public void MapAnim_Map2to1() {
            _mapAnim.StateMachine.SendEvent(States.Map2to1);
        }

        public void MapAnim_Map3to4() {
            _mapAnim.StateMachine.SendEvent(States.Map3to4);
        }

        public void MapAnim_Map4to3() {
            _mapAnim.StateMachine.SendEvent(States.Map4to3);
        }

        public void MapAnim_InFor4Page() {
            _mapAnim.StateMachine.SendEvent(States.InFor4Page);
        }

        /// <summary>
        /// Per-container commands like this one go straight to a field;
        /// SetMachinePartCollectedStates instead posts Collected through _machinePartList.
        /// </summary>
        public void PartsStatesContainer0_Default() {
            _partsStatesContainer0.StateMachine.SendEvent(States.Default);
        }

        public void PartsStatesContainer0_NoCollected() {
            _partsStatesContainer0.StateMachine.SendEvent(States.NoCollected);
        }

        public void PartsStatesContainer0_Collected() {
            _partsStatesContainer0.StateMachine.SendEvent(States.Collected);
        }

        public void PartsStatesContainer7_Default() {
            _partsStatesContainer7.StateMachine.SendEvent(States.Default);
        }

        public void PartsStatesContainer7_NoCollected() {
            _partsStatesContainer7.StateMachine.SendEvent(States.NoCollected);
        }

        public void PartsStatesContainer7_Collected() {
            _partsStatesContainer7.StateMachine.SendEvent(States.Collected);
        }

        public void PartsStatesContainer10_Default() {
            _partsStatesContainer10.StateMachine.SendEvent(States.Default);
        }

        public void PartsStatesContainer10_NoCollected() {
            _partsStatesContainer10.StateMachine.SendEvent(States.NoCollected);
        }

        public void PartsStatesContainer10_Collected() {
            _partsStatesContainer10.StateMachine.SendEvent(States.Collected);
        }

        public void PartsStatesContainer8_Default() {
            _partsStatesContainer8.StateMachine.SendEvent(States.Default);
        }

        public void PartsStatesContainer8_NoCollected() {
            _partsStatesContainer8.StateMachine.SendEvent(States.NoCollected);
        }

        public void PartsStatesContainer8_Collected() {
            _partsStatesContainer8.StateMachine.SendEvent(States.Collected);
        }

        public void PartsStatesContainer3_Default() {
            _partsStatesContainer3.StateMachine.SendEvent(States.Default);
        }

        public void PartsStatesContainer3_NoCollected() {
            _partsStatesContainer3.StateMachine.SendEvent(States.NoCollected);
        }

        public void PartsStatesContainer3_Collected() {
            _partsStatesContainer3.StateMachine.SendEvent(States.Collected);
        }

        public void PartsStatesContainer5_Default() {
            _partsStatesContainer5.StateMachine.SendEvent(States.Default);
        }

        public void PartsStatesContainer5_NoCollected() {
            _partsStatesContainer5.StateMachine.SendEvent(States.NoCollected);
        }

        public void PartsStatesContainer5_Collected() {
            _partsStatesContainer5.StateMachine.SendEvent(States.Collected);
        }

        public void PartsStatesContainer1_Default() {
            _partsStatesContainer1.StateMachine.SendEvent(States.Default);
        }

        public void PartsStatesContainer1_NoCollected() {
            _partsStatesContainer1.StateMachine.SendEvent(States.NoCollected);
        }

        public void PartsStatesContainer1_Collected() {
            _partsStatesContainer1.StateMachine.SendEvent(States.Collected);
        }

        public void PartsStatesContainer13_Default() {
            _partsStatesContainer13.StateMachine.SendEvent(States.Default);
        }

        public void PartsStatesContainer13_NoCollected() {
            _partsStatesContainer13.StateMachine.SendEvent(States.NoCollected);
        }

        public void PartsStatesContainer13_Collected() {
            _partsStatesContainer13.StateMachine.SendEvent(States.Collected);
        }

        public void PartsStatesContainer4_Default() {
            _partsStatesContainer4.StateMachine.SendEvent(States.Default);
        }

        public void PartsStatesContainer4_NoCollected() {
            _partsStatesContainer4.StateMachine.SendEvent(States.NoCollected);
        }

        public void PartsStatesContainer4_Collected() {
            _partsStatesContainer4.StateMachine.SendEvent(States.Collected);
        }

        public void PartsStatesContainer9_Default() {
            _partsStatesContainer9.StateMachine.SendEvent(States.Default);
        }

        public void PartsStatesContainer9_NoCollected() {
            _partsStatesContainer9.StateMachine.SendEvent(States.NoCollected);
        }

        public void PartsStatesContainer9_Collected() {
            _partsStatesContainer9.StateMachine.SendEvent(States.Collected);
        }

        public void PartsStatesContainer2_Default() {
            _partsStatesContainer2.StateMachine.SendEvent(States.Default);
        }

        public void PartsStatesContainer2_NoCollected() {
            _partsStatesContainer2.StateMachine.SendEvent(States.NoCollected);
        }

        public void PartsStatesContainer2_Collected() {
            _partsStatesContainer2.StateMachine.SendEvent(States.Collected);
        }

        public void PartsStatesContainer11_Default() {
            _partsStatesContainer11.StateMachine.SendEvent(States.Default);
        }

        public void PartsStatesContainer11_NoCollected() {
            _partsStatesContainer11.StateMachine.SendEvent(States.NoCollected);
        }

        public void PartsStatesContainer11_Collected() {
            _partsStatesContainer11.StateMachine.SendEvent(States.Collected);
        }

        public void PartsStatesContainer14_Default() {
            _partsStatesContainer14.StateMachine.SendEvent(States.Default);
        }

        public void PartsStatesContainer14_NoCollected() {
            _partsStatesContainer14.StateMachine.SendEvent(States.NoCollected);
        }

        public void PartsStatesContainer14_Collected() {
            _partsStatesContainer14.StateMachine.SendEvent(States.Collected);
        }

        public void PartsStatesContainer12_Default() {
            _partsStatesContainer12.StateMachine.SendEvent(States.Default);
        }

        public void PartsStatesContainer12_NoCollected() {
            _partsStatesContainer12.StateMachine.SendEvent(States.NoCollected);
        }

        public void PartsStatesContainer12_Collected() {
            _partsStatesContainer12.StateMachine.SendEvent(States.Collected);
        }

        public void PartsStatesContainer6_Default() {
            _partsStatesContainer6.StateMachine.SendEvent(States.Default);
        }

        public void PartsStatesContainer6_NoCollected() {
            _partsStatesContainer6.StateMachine.SendEvent(States.NoCollected);
        }

        public void PartsStatesContainer6_Collected() {
            _partsStatesContainer6.StateMachine.SendEvent(States.Collected);
        }

        /// <summary>
        /// Also sent by HideArrows and DismissArrowButtons.
        /// </summary>
        public void AlbumNavigationButtonsContainer_HideAll() {
            _albumNavigationButtonsContainer.StateMachine.SendEvent(States.HideAll);
        }

        /// <summary>
        /// Sent by SetNavigationArrowsState for page 2.
        /// </summary>
        public void AlbumNavigationButtonsContainer_ShowAll() {
            _albumNavigationButtonsContainer.StateMachine.SendEvent(States.ShowAll);
        }

        /// <summary>
        /// Sent by SetNavigationArrowsState for page 1.
        /// </summary>
        public void AlbumNavigationButtonsContainer_ShowUp() {
            _albumNavigationButtonsContainer.StateMachine.SendEvent(States.ShowUp);
        }

        /// <summary>
        /// Sent by SetNavigationArrowsState for page 3.
        /// </summary>
        public void AlbumNavigationButtonsContainer_ShowDown() {
            _albumNavigationButtonsContainer.StateMachine.SendEvent(States.ShowDown);
        }

        public void AlbumNavigationButtonUp_Up() {
            _albumNavigationButtonUp.StateMachine.SendEvent(States.Up);
        }

        public void AlbumNavigationButtonDown_Up() {
            _albumNavigationButtonDown.StateMachine.SendEvent(States.Up);
        }

        #endregion Commands

        /// <summary>
        /// Lookups are nested: partsContainer under mapAnim, the part containers under
        /// partsContainer and the arrow buttons under the arrow container, so each node must sit
        /// under that parent in the scene; all fields are set before the base call.
        /// </summary>
        protected override void InitializeComponents() {
            var __node = _sceneObject;
            _mapAnim = __node.FindById<ControlNode>("mapAnim");
            _albumNavigationButtonsContainer = __node.FindById<ControlNode>("albumNavigationButtonsContainer");
            _albumPageHolder = __node.FindById<ControlNode>("albumPageHolder");
            _swipeArea = __node.FindById<WidgetNode>("swipeArea");
            // In this class partsContainer serves only as the parent for the part container
            // lookups.
            _partsContainer = _mapAnim.FindById<RenderStatesNode>("partsContainer");
            _albumNavigationButtonUp = _albumNavigationButtonsContainer.FindById<ButtonNode>("albumNavigationButtonUp");
            _albumNavigationButtonDown =
                _albumNavigationButtonsContainer.FindById<ButtonNode>("albumNavigationButtonDown");
            _partsStatesContainer0 = _partsContainer.FindById<ControlNode>("partsStatesContainer0");
            _partsStatesContainer7 = _partsContainer.FindById<ControlNode>("partsStatesContainer7");
            _partsStatesContainer10 = _partsContainer.FindById<ControlNode>("partsStatesContainer10");
            _partsStatesContainer8 = _partsContainer.FindById<ControlNode>("partsStatesContainer8");
            _partsStatesContainer3 = _partsContainer.FindById<ControlNode>("partsStatesContainer3");
            _partsStatesContainer5 = _partsContainer.FindById<ControlNode>("partsStatesContainer5");
            _partsStatesContainer1 = _partsContainer.FindById<ControlNode>("partsStatesContainer1");
            _partsStatesContainer13 = _partsContainer.FindById<ControlNode>("partsStatesContainer13");
            _partsStatesContainer4 = _partsContainer.FindById<ControlNode>("partsStatesContainer4");
            _partsStatesContainer9 = _partsContainer.FindById<ControlNode>("partsStatesContainer9");
            _partsStatesContainer2 = _partsContainer.FindById<ControlNode>("partsStatesContainer2");
            _partsStatesContainer11 = _partsContainer.FindById<ControlNode>("partsStatesContainer11");
            _partsStatesContainer14 = _partsContainer.FindById<ControlNode>("partsStatesContainer14");
            _partsStatesContainer12 = _partsContainer.FindById<ControlNode>("partsStatesContainer12");
            _partsStatesContainer6 = _partsContainer.FindById<ControlNode>("partsStatesContainer6");

            base.InitializeComponents();

            /* start_nodes_access_excluded_from_generation */
            /* end_nodes_access_excluded_from_generation */
        }

        /* start_local_methods_excluded_from_generation */
        /* end_local_methods_excluded_from_generation */
    }
}
