/*
 * Drives a lock overlay that shows a level text, exposed through ILobbyLockOverlayUiControl.
 * InitializeComponents must run first: it finds the item control and its LevelText node before the
 * base setup. Show sends hide, then sets the text, then sends show, so each Show passes through
 * the hide state before the new text appears; Hide only sends hide. The States strings are the
 * only events sent to the item's state machine.
 */
using Evtero.Fsm;
using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;
using ZALVETIA.Common.UserInterface.GameIconFactory.SceneItems;

namespace ZALVETIA.Common.UserInterface.Lobby.Items.BigIcons
{
    [SceneResource("Lobby/GeneralBigIcon/sceneLockTitle.object")]
    public class LockTitleOverlayUiControl : UiControl, ILobbyLockOverlayUiControl
    {
        public static class States
        {
            public const string Show = "show";
            public const string Hide = "hide";
        }

        protected ControlNode _item;
        protected BitmapTextNode _levelText;

        public AbstractNode Node => this;

        public LockTitleOverlayUiControl(ContainerNode root) : base(root)
        {
        }

        public void Show(string value)
        {
            Hide();
            _levelText.TextRenderer.Text = value;
            Item_Show();
        }
        public void Hide()
        {
            Item_Hide();
        }


        public void Item_Show()
        {
            _item.StateMachine.SendEvent(States.Show);
        }
        public void Item_Hide()
        {
            _item.StateMachine.SendEvent(States.Hide);
        }

        protected override void InitializeComponents()
        {
            _item = _sceneObject.FindById<ControlNode>("item");
            _levelText = _item.FindById<BitmapTextNode>("LevelText");
            base.InitializeComponents();
        }
    }
}
