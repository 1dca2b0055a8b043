/*
 * Drives one page of the infinity challenge map: it ties six board buttons to board types, turns
 * challenge statuses into button state names, and passes button clicks and the scene's
 * "animationShown" signal on as events. InitializeComponents resolves the nodes, and OnInitialize
 * then fills the inherited BoardButtons and ButtonsStates maps. InitializeData reads those maps to
 * post one state event per board, so it depends on both earlier steps. The remaining public
 * methods send fixed event names to the location and button state machines so sequences can
 * animate them.
 */
using System;
using ZALVETIA.Common.Managers.Challenges.BoardGames;
using ZALVETIA.Common.Model.Challenges.Infinity;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.Map.Location;
using Evtero.Ext;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common;
using Slots.Common.Scene.Resources;

namespace ZALVETIA.Common.UI.UserInterface.InfinityChallenge.InfinityGame.Map.Locations
{
    /// <summary>
    /// The page0Item scene object must contain main_scene, loc_0 to loc_5 and their boardButton_N
    /// children for the lookups in InitializeComponents to succeed.
    /// </summary>
    [SceneResource("FourElementsInfinity/Map/page0Item.object", SceneAspect.Default)]
    public class LocationUiControl : LocationUiControlBase
    {
        /// <summary>
        /// These are the state names sent to the nodes. Dis, Up and Completed are also the values
        /// that ButtonsStates maps statuses to.
        /// </summary>
        public static class States
        {
            public const string Init = "init";

            public const string Falling = "falling";

            public const string Up = "up";

            public const string Dis = "dis";

            public const string Completed = "completed";
        }

        /// <summary>
        /// The config supplies the BoardTypesCollection. Its position i picks the board type for
        /// boardButton_i.
        /// </summary>
        private readonly InfinityFeaturedConfig _config;

        /// <summary>
        /// The control is itself the container node that the base class exposes.
        /// </summary>
        public override ContainerNode Node => this;

        #region Nodes

        /// <summary>
        /// main_scene is the root for every lookup, and it is the node whose "animationShown" event
        /// raises MapShowed.
        /// </summary>
        protected ControlNode _main_scene;
        protected ControlNode _loc_0;
        protected ControlNode _loc_5;
        protected ControlNode _loc_4;
        protected ControlNode _loc_1;
        protected ControlNode _loc_3;
        protected ControlNode _loc_2;
        protected ButtonNode _boardButton_0;
        protected ButtonNode _boardButton_5;
        protected ButtonNode _boardButton_4;
        protected ButtonNode _boardButton_1;
        protected ButtonNode _boardButton_3;
        protected ButtonNode _boardButton_2;
        /// <summary>
        /// This node is found inside boardButton_0, not under main_scene like the loc nodes.
        /// </summary>
        protected ContainerNode _boardButton_0loc_1;

        #endregion

        public LocationUiControl(ContainerNode node, InfinityFeaturedConfig config)
            : base(node)
        {
            _config = config;
        }

        /// <summary>
        /// This runs after the base initialization and needs the node fields already resolved,
        /// because it subscribes to them.
        /// </summary>
        protected override void OnInitialize()
        {
            base.OnInitialize();

            // When the scene reports "animationShown", MapShowed is raised. With no subscriber,
            // the null-conditional call does nothing.
            _main_scene.EventFilters.Add(new Slots.Common.EventFilterByEventName("animationShown", () =>
            {
                MapShowed?.Invoke();
            }));

            // Indexes 0 to 5 are read, so BoardTypesCollection needs at least six entries. Entry i
            // becomes the key for boardButton_i.
            BoardButtons.Add(_config.BoardTypesCollection[0], _boardButton_0);
            BoardButtons.Add(_config.BoardTypesCollection[1], _boardButton_1);
            BoardButtons.Add(_config.BoardTypesCollection[2], _boardButton_2);
            BoardButtons.Add(_config.BoardTypesCollection[3], _boardButton_3);
            BoardButtons.Add(_config.BoardTypesCollection[4], _boardButton_4);
            BoardButtons.Add(_config.BoardTypesCollection[5], _boardButton_5);

            // Only these three statuses have a state name. Locked maps to "dis", InProgress to
            // "up" and Completed to "completed".
            ButtonsStates.Add(InfinityChallengeStatus.Locked, States.Dis);
            ButtonsStates.Add(InfinityChallengeStatus.InProgress, States.Up);
            ButtonsStates.Add(InfinityChallengeStatus.Completed, States.Completed);

            // All six buttons raise the same argument-free OnBoardClicked, so a subscriber cannot
            // tell which board was pressed.
            _boardButton_0.Clicked += () => OnBoardClicked?.Invoke();
            _boardButton_1.Clicked += () => OnBoardClicked?.Invoke();
            _boardButton_2.Clicked += () => OnBoardClicked?.Invoke();
            _boardButton_3.Clicked += () => OnBoardClicked?.Invoke();
            _boardButton_4.Clicked += () => OnBoardClicked?.Invoke();
            _boardButton_5.Clicked += () => OnBoardClicked?.Invoke();
        }

        /// <summary>
        /// For each board, the state name is chosen from the location status and the board's own
        /// progress, and then posted to that board's button.
        /// </summary>
        public override void InitializeData(InfinityChallengeLocation locationInfo)
        {
            foreach (var board in locationInfo.Boards)
            {
                if (board == null)
                {
                    return;
                }

                if (!BoardButtons.ContainsKey(board.BoardType))
                {
                    return;
                }

                var button = BoardButtons[board.BoardType];

                string nodeStateName;
                // A completed location forces "completed" on every board, whatever each board's
                // own progress says.
                if (locationInfo.Status == InfinityChallengeStatus.Completed)
                {
                    nodeStateName = ButtonsStates[InfinityChallengeStatus.Completed];
                }
                else
                {
                    // A board with no progress is shown as Locked ("dis"); otherwise its progress
                    // status picks the state. For example, a location InProgress with a board at
                    // InProgress posts "up", while a board with null progress posts "dis".
                    nodeStateName = board.Progress == null ? ButtonsStates[InfinityChallengeStatus.Locked] : ButtonsStates[board.Progress.Status];
                }

                button.PostStateMachineEvent(nodeStateName);
            }
        }

        #region Sequence-related methods

        /// <summary>
        /// Both events override the base declarations and are raised only by the handlers attached
        /// in OnInitialize.
        /// </summary>
        public override event Action OnBoardClicked;
        public override event Action MapShowed;

        /// <summary>
        /// Each LocN_Init and LocN_Falling pair sends "init" or "falling" to the loc_N node. The
        /// BoardButtonN methods send "up", "dis" or "completed" straight to that board's button,
        /// going past the status mapping in InitializeData.
        /// </summary>
        public void Loc0_Init()
        {
            _loc_0.StateMachine.SendEvent("init");
        }

        public void Loc0_Falling()
        {
            _loc_0.StateMachine.SendEvent("falling");
        }

        public void BoardButton0_Up()
        {
            _boardButton_0.StateMachine.SendEvent("up");
        }

        public void BoardButton0_Dis()
        {
            _boardButton_0.StateMachine.SendEvent("dis");
        }

        public void BoardButton0_Completed()
        {
            _boardButton_0.StateMachine.SendEvent("completed");
        }

        public void Loc5_Init()
        {
            _loc_5.StateMachine.SendEvent("init");
        }

        public void Loc5_Falling()
        {
            _loc_5.StateMachine.SendEvent("falling");
        }

        public void BoardButton5_Up()
        {
            _boardButton_5.StateMachine.SendEvent("up");
        }

        public void BoardButton5_Dis()
        {
            _boardButton_5.StateMachine.SendEvent("dis");
        }

        public void BoardButton5_Completed()
        {
            _boardButton_5.StateMachine.SendEvent("completed");
        }

        public void Loc4_Init()
        {
            _loc_4.StateMachine.SendEvent("init");
        }

        public void Loc4_Falling()
        {
            _loc_4.StateMachine.SendEvent("falling");
        }

        public void BoardButton4_Up()
        {
            _boardButton_4.StateMachine.SendEvent("up");
        }

        public void BoardButton4_Dis()
        {
            _boardButton_4.StateMachine.SendEvent("dis");
        }

        public void BoardButton4_Completed()
        {
            _boardButton_4.StateMachine.SendEvent("completed");
        }

        public void Loc1_Init()
        {
            _loc_1.StateMachine.SendEvent("init");
        }

        public void Loc1_Falling()
        {
            _loc_1.StateMachine.SendEvent("falling");
        }

        public void BoardButton1_Up()
        {
            _boardButton_1.StateMachine.SendEvent("up");
        }

        public void BoardButton1_Dis()
        {
            _boardButton_1.StateMachine.SendEvent("dis");
        }

        public void BoardButton1_Completed()
        {
            _boardButton_1.StateMachine.SendEvent("completed");
        }

        public void Loc3_Init()
        {
            _loc_3.StateMachine.SendEvent("init");
        }

        public void Loc3_Falling()
        {
            _loc_3.StateMachine.SendEvent("falling");
        }

        public void BoardButton3_Up()
        {
            _boardButton_3.StateMachine.SendEvent("up");
        }

        public void BoardButton3_Dis()
        {
            _boardButton_3.StateMachine.SendEvent("dis");
        }

        public void BoardButton3_Completed()
        {
            _boardButton_3.StateMachine.SendEvent("completed");
        }

        public void Loc2_Init()
        {
            _loc_2.StateMachine.SendEvent("init");
        }

        public void Loc2_Falling()
        {
            _loc_2.StateMachine.SendEvent("falling");
        }

        public void BoardButton2_Up()
        {
            _boardButton_2.StateMachine.SendEvent("up");
        }

        public void BoardButton2_Dis()
        {
            _boardButton_2.StateMachine.SendEvent("dis");
        }

        public void BoardButton2_Completed()
        {
            _boardButton_2.StateMachine.SendEvent("completed");
        }

        #endregion

        /// <summary>
        /// Lookups are nested: main_scene comes from _sceneObject, each loc_N comes from
        /// main_scene, and each boardButton_N is searched only within its own loc_N. Reordering
        /// these lines would read a field before it is set.
        /// </summary>
        protected override void InitializeComponents()
        {
            _main_scene = _sceneObject.FindById<ControlNode>("main_scene");
            _loc_0 = _main_scene.FindById<ControlNode>("loc_0");
            _loc_5 = _main_scene.FindById<ControlNode>("loc_5");
            _loc_4 = _main_scene.FindById<ControlNode>("loc_4");
            _loc_1 = _main_scene.FindById<ControlNode>("loc_1");
            _loc_3 = _main_scene.FindById<ControlNode>("loc_3");
            _loc_2 = _main_scene.FindById<ControlNode>("loc_2");
            _boardButton_0 = _loc_0.FindById<ButtonNode>("boardButton_0");
            _boardButton_5 = _loc_5.FindById<ButtonNode>("boardButton_5");
            _boardButton_4 = _loc_4.FindById<ButtonNode>("boardButton_4");
            _boardButton_1 = _loc_1.FindById<ButtonNode>("boardButton_1");
            _boardButton_3 = _loc_3.FindById<ButtonNode>("boardButton_3");
            _boardButton_2 = _loc_2.FindById<ButtonNode>("boardButton_2");
            _boardButton_0loc_1 = _boardButton_0.FindById<ContainerNode>("loc_1");

            // The base call runs after every node field has been assigned.
            base.InitializeComponents();
        }
    }
}
