/*
 * Drives a lobby progression display by sending named state events to the state machines of two
 * scene nodes, "shell" and "toolTipButton". InitializeComponents finds these nodes by id, and
 * OnInitialize builds a table from progression index to shell event. SetProgressionState is the
 * usual entry point, while ShellClicked passes tooltip button clicks on to subscribers.
 */
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;
using System;
using System.Collections.Generic;


namespace ZALVETIA.Common.UI.UserInterface.LevelRush
{
    [SceneResource("LobbyCustomization/Top/shell.object", AsyncStates.Async)]
    public class LevelRushV2ProgressionUiControl : UiControl
    {
        /// <summary>
        /// Maps the indexes 0 to 4 to the methods that send "one" through "five" to the shell. It
        /// stays null until OnInitialize runs, so SetProgressionState cannot be called before then.
        /// </summary>
        private Dictionary<int, Action> _progressionStates;

        protected ControlNode _shell;
        protected ButtonNode _toolTipButton;
        /// <summary>
        /// Handlers attach straight to the button's Clicked event, so subscribing before
        /// InitializeComponents has set _toolTipButton fails.
        /// </summary>
        public event Action ShellClicked
        {
            add => _toolTipButton.Clicked+= value;
            remove => _toolTipButton.Clicked-= value;
        }

        public LevelRushV2ProgressionUiControl(AbstractNode rootNode) :base(rootNode)
        {

        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            _progressionStates = new Dictionary<int, Action>
            {
                { 0, Shell_One},
                { 1, Shell_Two},
                { 2, Shell_Three},
                { 3, Shell_Four},
                { 4, Shell_Five}
            };
        }

        public void SetProgressionState(int stateIndex)
        {
            // An index outside the table, such as -1 or 7, leaves action null, so the shell falls
            // back to "one".
            _progressionStates.TryGetValue(stateIndex,out var action);
            (action ?? Shell_One).Invoke();
        }


        public void Shell_One()
        {
            _shell.StateMachine.SendEvent("one");
        }

        public void Shell_Two()
        {
            _shell.StateMachine.SendEvent("two");
        }

        public void Shell_Three()
        {
            _shell.StateMachine.SendEvent("three");
        }

        public void Shell_Four()
        {
            _shell.StateMachine.SendEvent("four");
        }

        public void Shell_Five()
        {
            _shell.StateMachine.SendEvent("five");
        }
 
        public void ToolTipButton_Up()
        {
            _toolTipButton.StateMachine.SendEvent("up");
        }

        public void ToolTipButton_Dis()
        {
            _toolTipButton.StateMachine.SendEvent("dis");
        }
     

        protected override void InitializeComponents()
        {
            this._shell = _sceneObject.FindById<ControlNode>("shell");
            this._toolTipButton = _sceneObject.FindById<ButtonNode>("toolTipButton");
            base.InitializeComponents();
        }

        /// <summary>
        /// These constants match the literal event names sent above, but the methods do not read
        /// them, so changing a constant alone does not change what is sent.
        /// </summary>
        public static class States
        {
            public const string One = "one";
            public const string Two = "two";
            public const string Three = "three";
            public const string Four = "four";
            public const string Five = "five";
            public const string Up = "up";
            public const string Dis = "dis";
        }
    }
}
