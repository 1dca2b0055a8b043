/*
 * Shows a slot-in-progress overlay whose bar is drawn by stretching the progress node
 * horizontally; SetProgress needs InitializeComponents to have found that node.
 */
using Evtero;
using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UserInterface.Lobby.Items.BigIcons
{
    [SceneResource("Lobby/GeneralBigIcon/sceneSlotInProgress.object")]
    public class SlotInProgressOverlayUiControl : UiControl
    {
        protected ControlNode _progress;

        public SlotInProgressOverlayUiControl(ContainerNode root) : base(root)
        {
        }

        public void SetProgress(float progressValue)
        {
            // Only X changes and Y is kept; for example 0.5 draws the node at half its unscaled
            // width.
            _progress.TransformModel.Scale = new Vector2D(progressValue, _progress.TransformModel.Scale.Y);
        }

        protected override void InitializeComponents()
        {
            _progress = _sceneObject.FindById<ControlNode>("progress");
            base.InitializeComponents();
        }
    }
}
