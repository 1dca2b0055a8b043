/*
 * Landscape popup that shows a coin reward amount. Its nodes are found along a fixed chain: scale
 * container, then Popup, then CloseBtn and reward. Each id must therefore exist at that depth in
 * the scene. The remaining methods send show, hide and button-up events to the popup and close
 * button state machines without returning anything to wait on.
 */
using ZALVETIA.Common.UI.UserInterface.Popups;
using Evtero;
using Evtero.Ext;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Utils;
using Slots.Common.Scene.Resources;

namespace ZALVETIA.Common.UI.UserInterface.Maze.Popups
{
    [DynamicSceneResource("{ColosseumEscape}/TreasureRewardPopup/scene.object", SceneAspect.Landscape)]
    public class MazeCoinsRewardPopup : PopupV3Layout<Unit>
    {
        protected Evtero.Scene.V3.Layout.BoundsLayoutElementNode _scaleContainer;
        protected ControlNode _popup;
        protected Evtero.Scene.V3.Widgets.ButtonNode _closeBtn;
        protected BitmapTextNode _reward;
        public MazeCoinsRewardPopup(ContainerNode node)
             : base(node)
        {
        }
        public void SetRewardAmount(double rewardAmount)
        {
            // The double is formatted by ToCommaSeparatedString and otherwise passed through
            // unchanged; nothing here rounds it.
            _reward.TextRenderer.Text = rewardAmount.ToCommaSeparatedString();
        }

        public void Popup_Show()
        {
            _popup.StateMachine.SendEvent(States.Show);
        }

        public void Popup_Hide()
        {
            _popup.StateMachine.SendEvent(States.Hide);
        }

        public void CloseBtn_Up()
        {
            _closeBtn.StateMachine.SendEvent(States.Up);
        }

        protected override void InitializeComponents()
        {
            _scaleContainer = _sceneObject.FindById<Evtero.Scene.V3.Layout.BoundsLayoutElementNode>("scaleContainer");
            // Popup is searched under the scale container, not the scene root, and CloseBtn and
            // reward are searched under Popup in turn.
            _popup = _scaleContainer.FindById<ControlNode>("Popup");
            _closeBtn = _popup.FindById<Evtero.Scene.V3.Widgets.ButtonNode>("CloseBtn");
            _reward = _popup.FindById<BitmapTextNode>("reward");
            base.InitializeComponents();
        }

        public static class States
        {
            public const string Show = "show";
            public const string Hide = "hide";
            public const string Up = "up";
        }
    }
}
