/*
 * Wraps a holiday lobby button and its icon, both steered by sending named events to their state
 * machines. InitializeComponents finds the XmasBtn button and the XmasIcon control inside it
 * before the base setup, and Container exposes the button as this control's root. Each hover, up
 * and icon method sends a single event and does nothing else.
 */
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Scene.Resources;

namespace ZALVETIA.Common.UserInterface.Lobby.Items.Xmas
{
    [SceneResource("Lobby/sceneXmasBtn.object")]
    public class LobbyXmasButtonUiControl : LobbyUiControl
    {
        /// <summary>
        /// These strings are sent as events: the first three go to the button, the last two to the
        /// icon.
        /// </summary>
        public static class States
        {
            public const string NoSoundHover = "noSoundHover";
            public const string YesSoundHover = "yesSoundHover";
            public const string Up = "up";
            public const string OldIcon = "old_icon";
            public const string NewIcon = "new_icon";
        }

        protected ButtonNode _xmasBtn;
        protected ControlNode _xmasIcon;

        public override AbstractNode Container
        {
            get { return _xmasBtn; }
        }

        public LobbyXmasButtonUiControl(AbstractNode root) : base(root)
        {
        }

        public void XmasBtn_NoSoundHover()
        {
            _xmasBtn.StateMachine.SendEvent(States.NoSoundHover);
        }
        public void XmasBtn_YesSoundHover()
        {
            _xmasBtn.StateMachine.SendEvent(States.YesSoundHover);
        }
        public void XmasBtn_Up()
        {
            _xmasBtn.StateMachine.SendEvent(States.Up);
        }

        public void XmasIcon_OldIcon()
        {
            _xmasIcon.StateMachine.SendEvent(States.OldIcon);
        }
        public void XmasIcon_NewIcon()
        {
            _xmasIcon.StateMachine.SendEvent(States.NewIcon);
        }

        protected override void InitializeComponents()
        {
            _xmasBtn = _sceneObject.FindById<ButtonNode>("XmasBtn");
            _xmasIcon = _xmasBtn.FindById<ControlNode>("XmasIcon");
            base.InitializeComponents();
        }
    }
}
