/*
 * Chest icon layout element that hosts other controls in one of two places. The place depends on
 * which AttachUiControl overload the call binds to.
 */
using Evtero.Scene.V3;
using Evtero.Scene.V3.Layout;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UI.UserInterface.Maze
{
    [DynamicSceneResource("{ColosseumEscape}/{MainScene}/chestIcon.object", SceneAspect.Landscape)]
    [NotUniquePerMoment(2)]
    public class PrizeChestIconUiControl : LayoutElementUiControl
    {
        protected ControlNode _chestIcon;
        protected LinearLayoutGroupNode _itemsPlaceholder;
        public PrizeChestIconUiControl(BoundsLayoutElementNode rootNode)
               : base(rootNode)
        {
        }

        /// <summary>
        /// Overloads bind by the argument's static type. A value typed as LayoutElementUiControl
        /// goes to the items layout group. One typed only as UiControl becomes a plain child of the
        /// chest icon node.
        /// </summary>
        public void AttachUiControl(UiControl control)
        {
            _chestIcon.AddChild(control);
        }

        public void AttachUiControl(LayoutElementUiControl control)
        {
            _itemsPlaceholder.AddLayoutElementAsChild(control);
        }

        protected override void InitializeComponents()
        {
            _chestIcon = _sceneObject.FindById<ControlNode>("chestIcon");
            _itemsPlaceholder = _sceneObject.FindById<LinearLayoutGroupNode>("itemsPlaceholder");
            base.InitializeComponents();
        }
    }
}
