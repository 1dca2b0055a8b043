/*
 * Loads a button node from the scene object and forwards four named events to its state machine.
 * InitializeComponents finds the node with id "XmasButton" and stores it before calling the base
 * initialization, so the field is already set while that runs. Both properties and every
 * forwarding method read this field, so they need InitializeComponents to have run first.
 */
using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;
using Evtero.Scene.V3.Widgets;
using Evtero.Components;
using Evtero.Fsm;
using Slots.Common;

namespace ZALVETIA.Common.UserInterface.Lobby.Items.Xmas
{
    [SceneResource("Lobby/sceneButtonXmas.object")]
    [NotUniquePerMoment(2)]
    public class LobbyButtonXmasUiControl : LobbyUiControl
    {
        protected ButtonNode _xmasButton;
        /// <summary>
        /// Returns the same node as XmasButton, typed as AbstractNode to match the base class
        /// member.
        /// </summary>
        public override AbstractNode Container
        {
            get
            {
                return _xmasButton;
            }
        }
        /// <summary>
        /// Event names for the button's state machine; each public method below sends exactly one
        /// of them.
        /// </summary>
        public static class States
        {
            public const string NoSoundHover = "noSoundHover";
            public const string YesSoundHover = "yesSoundHover";
            public const string Up = "up";
            public const string Up1 = "up1";
        }
        /// <summary>
        /// Exposes the same stored button, typed as ControlNode.
        /// </summary>
        public ControlNode XmasButton
        {
            get
            {
                return this._xmasButton;
            }
        }
        public LobbyButtonXmasUiControl(AbstractNode root) : base(root)
        {
        }
        public void XmasButton_NoSoundHover()
        {
            _xmasButton.StateMachine.SendEvent(States.NoSoundHover);
        }
        public void XmasButton_YesSoundHover()
        {
            _xmasButton.StateMachine.SendEvent(States.YesSoundHover);
        }
        public void XmasButton_Up()
        {
            _xmasButton.StateMachine.SendEvent(States.Up);
        }
        public void XmasButton_Up1()
        {
            _xmasButton.StateMachine.SendEvent(States.Up1);
        }

        protected override void InitializeComponents()
        {
            this._xmasButton = _sceneObject.FindById<ButtonNode>("XmasButton");
            base.InitializeComponents();
        }
    }
}
