/*
 * Loads the challenges button from the scene object and forwards four named events to its state
 * machine. InitializeComponents finds the node with id "ChallengesButton" before calling the base
 * initialization. The Button property and every forwarding method read that field, so they depend
 * on InitializeComponents having run.
 */
using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;
using Evtero.Scene.V3.Widgets;
using Evtero.Components;
using Evtero.Fsm;

namespace ZALVETIA.Common.UserInterface.Lobby.Items.Xmas
{
    [SceneResource("Lobby/sceneButtonChallenge.object")]
    public class LobbyChallengeButtonItem : UiControl
    {
        protected ButtonNode _challengesButton;
        public ControlNode Button { get { return this._challengesButton; } }
        /// <summary>
        /// Event names for the button's state machine; "up_double" is a separate event from "up",
        /// and each method below sends one of them.
        /// </summary>
        public static class States
        {
            public const string NoSoundHover = "noSoundHover";
            public const string YesSoundHover = "yesSoundHover";
            public const string Up = "up";
            public const string UpDouble = "up_double";
        }

        /// <summary>
        /// The root is typed ContainerNode here, while the lobby controls in this folder take an
        /// AbstractNode.
        /// </summary>
        public LobbyChallengeButtonItem(ContainerNode root)
            : base(root)
        {
        }
        public void ChallengesButton_NoSoundHover()
        {
            _challengesButton.StateMachine.SendEvent(States.NoSoundHover);
        }
        public void ChallengesButton_YesSoundHover()
        {
            _challengesButton.StateMachine.SendEvent(States.YesSoundHover);
        }
        public void ChallengesButton_Up()
        {
            _challengesButton.StateMachine.SendEvent(States.Up);
        }
        public void ChallengesButton_UpDouble()
        {
            _challengesButton.StateMachine.SendEvent(States.UpDouble);
        }
        protected override void InitializeComponents()
        {
            this._challengesButton = _sceneObject.FindById<ButtonNode>("ChallengesButton");
            base.InitializeComponents();
        }
    }
}
