/*
 * Binds a portrait path scene to code. InitializeComponents looks up named nodes once, and
 * OnInitialize then wires the up, down, go and go-steps buttons to public callbacks and gathers
 * the fourteen chest containers into Chests. Callers drive the scene only by sending string events
 * to the state machines on the path, pegasus, button and sound nodes, and they move the pegasus by
 * setting Progress. The four page transition methods each send an event and return a task that
 * completes after the target state's enter action duration, so awaiting one before starting the
 * next keeps page changes in sequence.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Evtero;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Ext;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Layout;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UI.UserInterface.CollectiblesCommon.Path
{
    [DynamicSceneResource("{LantavexShow}/Path/pathScene.object", SceneAspect.Portrait)]
    public class AlbumPathPageUiControl : LayoutUiControl
    {
        /// <summary>
        /// Event and state ids sent to the scene's state machines; each string must match an id
        /// defined in the scene file. Several ids are shared between machines: Init and Fly go to
        /// both the pegasus and the go-button sound, and Up goes to every button.
        /// </summary>
        public static class States
        {
            public const string In = "in";
            public const string Page1to2 = "page1to2";
            public const string Page2to1 = "page2to1";
            public const string Page2to3 = "page2to3";
            public const string Page3to2 = "page3to2";
            public const string Page1 = "page1";
            public const string Page2 = "page2";
            public const string Page3 = "page3";
            public const string Init = "init";
            public const string Fly = "fly";
            public const string Finish = "finish";
            public const string Up = "up";
            public const string GoSteps = "goSteps";
            public const string Go = "go";
            public const string SoundPlay = "sound_play";
            public const string SoundStop = "sound_stop";
        }
        
        /// <summary>
        /// Fourteen ascending fractions between 0 and 1, the same count as the chests in Chests.
        /// The readonly only fixes the reference, so callers can still change the list's contents.
        /// </summary>
        public readonly List<float> CheckpointsValues = new List<float>()
        {
            0.070f,
            0.140f,
            0.227f,
            0.304f,
            0.355f,
            0.395f,
            0.483f,
            0.539f,
            0.642f,
            0.691f,
            0.754f,
            0.836f,
            0.920f,
            0.985f
        };
        
        /// <summary>
        /// These are public delegate fields rather than events, so any holder can replace them
        /// outright. The button handlers read them at click time and skip the call when they are
        /// null.
        /// </summary>
        public Action UpButtonClicked;
        public Action DownButtonClicked;
        
        protected BoundsLayoutElementNode _pathContentHolder;
        protected BoundsLayoutElementNode _btnUpContentHolder;
        protected BoundsLayoutElementNode _btnDownContentHolder;
        protected BoundsLayoutElementNode _btnGoContentHolder;
        protected ControlNode _mainSound;
        protected ControlNode _pathStates;
        protected WidgetNode _swipeArea;
        protected ButtonNode _upBtn;
        protected ButtonNode _downBtn;
        protected ControlNode _goBtnTooltip;
        protected ControlNode _buttonGoStates;
        protected ControlNode _goBtnSound;
        protected ContainerNode _chest_14;
        protected ContainerNode _chest_13;
        protected ContainerNode _chest_12;
        protected ContainerNode _chest_11;
        protected ContainerNode _chest_10;
        protected ContainerNode _chest_09;
        protected ContainerNode _chest_08;
        protected ContainerNode _chest_07;
        protected ContainerNode _chest_06;
        protected ContainerNode _chest_05;
        protected ContainerNode _chest_04;
        protected ContainerNode _chest_03;
        protected ContainerNode _chest_02;
        protected ContainerNode _chest_01;
        protected ProgressBarNode _pegasusAnimation;
        protected ButtonNode _goStepsBtn;
        protected ButtonNode _goBtn;
        protected ControlNode _pegasusStates;
        protected MultilineBitmapTextNode _goValue;

        public ContainerNode GoTooltip
        {
            get { return _goBtnTooltip; }
        }

        /// <summary>
        /// Set once in OnInitialize and null before that; index 0 holds chest_01 and index 13 holds
        /// chest_14.
        /// </summary>
        public List<ContainerNode> Chests { get; private set; }

        public WidgetNode SwipeArea
        {
            get { return _swipeArea; }
        }

        /// <summary>
        /// Reads and writes the numeric value of the pegasusAnimation progress bar, which sits
        /// inside pathStates. No clamping or checking happens here.
        /// </summary>
        public float Progress
        {
            get { return _pegasusAnimation.Numeric.Value; }
            set { _pegasusAnimation.Numeric.Value = value; }
        }

        /// <summary>
        /// Write-only: it sets the number shown in goValue inside the go-steps button, and there is
        /// no getter, so callers must keep their own copy of the value.
        /// </summary>
        public int AvailableSteps
        {
            set { _goValue.TextRenderer.Number = value; }
        }
        
        public AlbumPathPageUiControl(AbstractNode rootNode)
            : base(rootNode)
        {
        }

        /// <summary>
        /// Hides the whole go holder, so the tooltip, both go buttons and the go sound node are
        /// hidden with it. No method in this class unhides it.
        /// </summary>
        public void HideGoButton()
        {
            _btnGoContentHolder.Hidden = true;
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            // Each lambda forwards to the matching public callback at click time, so handlers
            // added or replaced after initialisation still receive clicks.
            _upBtn.Clicked += () =>
            {
                UpButtonClicked?.Invoke();
            };
            
            _downBtn.Clicked += () =>
            {
                DownButtonClicked?.Invoke();
            };

            _goBtn.Clicked += () =>
            {
                GoClicked?.Invoke();
            };

            _goStepsBtn.Clicked += () =>
            {
                GoStepsClicked?.Invoke();
            };

            // Built after base.OnInitialize from fields filled in InitializeComponents and ordered
            // by chest number, so a chest's list index is its number minus one; for example,
            // chest_05 sits at index 4.
            Chests = new List<ContainerNode>
            {
                _chest_01, _chest_02, _chest_03, _chest_04, _chest_05, _chest_06, _chest_07,
                _chest_08, _chest_09, _chest_10, _chest_11, _chest_12, _chest_13, _chest_14
            };
        }

        /// <summary>
        /// Sends the transition event, then waits an empty interval as long as the Page1to2 state's
        /// enter action. The task therefore ends when that nominal duration has passed, not on a
        /// state machine callback. Requires pathStates to hold a state with this id.
        /// </summary>
        public Task Page1to2Async()
        {
            PathStates_Page1to2();
            return _pathStates.StartActionAsync(new EmptyIntervalAction(_pathStates.StateMachine.FindStateById(States.Page1to2).EnterAction.DurationInMilliseconds));
        }

        public Task Page2to3Async()
        {
            PathStates_Page2to3();
            return _pathStates.StartActionAsync(new EmptyIntervalAction(_pathStates.StateMachine.FindStateById(States.Page2to3).EnterAction.DurationInMilliseconds));
        }

        public Task Page3to2Async()
        {
            PathStates_Page3to2();
            return _pathStates.StartActionAsync(new EmptyIntervalAction(_pathStates.StateMachine.FindStateById(States.Page3to2).EnterAction.DurationInMilliseconds));
        }

        public Task Page2to1Async()
        {
            PathStates_Page2to1();
            return _pathStates.StartActionAsync(new EmptyIntervalAction(_pathStates.StateMachine.FindStateById(States.Page2to1).EnterAction.DurationInMilliseconds));
        }

        /// <summary>
        /// Unlike the page methods, this posts the event and returns the task given by
        /// PostStateMachineEventAsync, so the timing comes from the state machine itself.
        /// </summary>
        public Task PegasusStatesFinishAsync()
        {
            return _pegasusStates.PostStateMachineEventAsync(States.Finish);
        }
        
        /// <summary>
        /// The first argument controls the down button and the second the up button, the reverse of
        /// the order of the assignments below; true hides the button.
        /// </summary>
        public void UpdateArrowStates(bool downBtnHidden, bool upBtnHidden)
        {
            _upBtn.Hidden = upBtnHidden;
            _downBtn.Hidden = downBtnHidden;
        }

        #region State Machines
        /// <summary>
        /// SendEvent returns nothing, so these wrappers fire without waiting. Use the Async methods
        /// when later steps depend on an animation finishing.
        /// </summary>
        public void PathStates_In() { _pathStates.StateMachine.SendEvent(States.In); }
        public void PathStates_Page1to2() { _pathStates.StateMachine.SendEvent(States.Page1to2); }
        public void PathStates_Page2to1() { _pathStates.StateMachine.SendEvent(States.Page2to1); }
        public void PathStates_Page2to3() { _pathStates.StateMachine.SendEvent(States.Page2to3); }
        public void PathStates_Page3to2() { _pathStates.StateMachine.SendEvent(States.Page3to2); }
        public void PathStates_Page1() { _pathStates.StateMachine.SendEvent(States.Page1); }
        public void PathStates_Page2() { _pathStates.StateMachine.SendEvent(States.Page2); }
        public void PathStates_Page3() { _pathStates.StateMachine.SendEvent(States.Page3); }

        public void PegasusStates_Init() { _pegasusStates.StateMachine.SendEvent(States.Init); }
        public void PegasusStates_Fly() { _pegasusStates.StateMachine.SendEvent(States.Fly); }
        public void PegasusStates_Finish() { _pegasusStates.StateMachine.SendEvent(States.Finish); }

        public void UpBtn_Up() { _upBtn.StateMachine.SendEvent(States.Up); }
        public void DownBtn_Up() { _downBtn.StateMachine.SendEvent(States.Up); }
        
        public void ButtonGoStates_GoSteps() { _buttonGoStates.StateMachine.SendEvent(States.GoSteps); }
        public void ButtonGoStates_Go() { _buttonGoStates.StateMachine.SendEvent(States.Go); }
        
        public void GoStepsBtn_Up() { _goStepsBtn.StateMachine.SendEvent(States.Up); }
        public void GoBtn_Up() { _goBtn.StateMachine.SendEvent(States.Up); }

        /// <summary>
        /// Reuses the Init and Fly ids with the go-button sound machine, so the same strings drive
        /// both it and the pegasus.
        /// </summary>
        public void GoBtnSound_Init() { _goBtnSound.StateMachine.SendEvent(States.Init); }
        public void GoBtnSound_Fly() { _goBtnSound.StateMachine.SendEvent(States.Fly); }

        public void MainSound_SoundPlay() { _mainSound.StateMachine.SendEvent(States.SoundPlay); }
        public void MainSound_SoundStop() { _mainSound.StateMachine.SendEvent(States.SoundStop); }
        #endregion

        #region Events
        /// <summary>
        /// These are real events, unlike the up and down delegates; they are raised from the go and
        /// go-steps button handlers in OnInitialize.
        /// </summary>
        public event Action GoClicked;
        public event Action GoStepsClicked;
        #endregion
        
        /// <summary>
        /// Every node is found by id before base is called, and each lookup searches inside a node
        /// found earlier. Reordering the lines can therefore leave a parent null: the chests and
        /// pegasusAnimation come from pathStates, which comes from pathContentHolder.
        /// </summary>
        protected override void InitializeComponents()
        {
            _pathContentHolder = _sceneObject.FindById<BoundsLayoutElementNode>("pathContentHolder");
            _btnUpContentHolder = _sceneObject.FindById<BoundsLayoutElementNode>("btnUpContentHolder");
            _btnDownContentHolder = _sceneObject.FindById<BoundsLayoutElementNode>("btnDownContentHolder");
            _btnGoContentHolder = _sceneObject.FindById<BoundsLayoutElementNode>("btnGoContentHolder");
            _mainSound = _sceneObject.FindById<ControlNode>("mainSound");
            _pathStates = _pathContentHolder.FindById<ControlNode>("pathStates");
            _swipeArea = _pathContentHolder.FindById<WidgetNode>("swipeArea");
            _upBtn = _btnUpContentHolder.FindById<ButtonNode>("UpBtn");
            _downBtn = _btnDownContentHolder.FindById<ButtonNode>("DownBtn");
            _goBtnTooltip = _btnGoContentHolder.FindById<ControlNode>("goBtnTooltip");
            _buttonGoStates = _btnGoContentHolder.FindById<ControlNode>("buttonGoStates");
            _goBtnSound = _btnGoContentHolder.FindById<ControlNode>("goBtnSound");
            _chest_14 = _pathStates.FindById<ContainerNode>("chest_14");
            _chest_13 = _pathStates.FindById<ContainerNode>("chest_13");
            _chest_12 = _pathStates.FindById<ContainerNode>("chest_12");
            _chest_11 = _pathStates.FindById<ContainerNode>("chest_11");
            _chest_10 = _pathStates.FindById<ContainerNode>("chest_10");
            _chest_09 = _pathStates.FindById<ContainerNode>("chest_09");
            _chest_08 = _pathStates.FindById<ContainerNode>("chest_08");
            _chest_07 = _pathStates.FindById<ContainerNode>("chest_07");
            _chest_06 = _pathStates.FindById<ContainerNode>("chest_06");
            _chest_05 = _pathStates.FindById<ContainerNode>("chest_05");
            _chest_04 = _pathStates.FindById<ContainerNode>("chest_04");
            _chest_03 = _pathStates.FindById<ContainerNode>("chest_03");
            _chest_02 = _pathStates.FindById<ContainerNode>("chest_02");
            _chest_01 = _pathStates.FindById<ContainerNode>("chest_01");
            _pegasusAnimation = _pathStates.FindById<ProgressBarNode>("pegasusAnimation");
            _goStepsBtn = _buttonGoStates.FindById<ButtonNode>("goStepsBtn");
            _goBtn = _buttonGoStates.FindById<ButtonNode>("goBtn");
            // pegasusStates lives inside the progress bar node, and goValue lives inside
            // goStepsBtn, which in turn sits under buttonGoStates.
            _pegasusStates = _pegasusAnimation.FindById<ControlNode>("pegasusStates");
            _goValue = _goStepsBtn.FindById<MultilineBitmapTextNode>("goValue");
            
            base.InitializeComponents();
        }
    }
}
