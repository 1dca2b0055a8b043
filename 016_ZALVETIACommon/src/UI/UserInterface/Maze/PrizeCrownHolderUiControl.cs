/*
 * Crown holder layout element that shows a crown count as text and hosts child controls on its
 * crownItemHolder node.
 */
using Evtero.Scene.V3;
using Evtero.Scene.V3.Layout;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UI.UserInterface.Maze
{
    [DynamicSceneResource("{ColosseumEscape}/{MainScene}/crownItemHolder.object", SceneAspect.Landscape)]
    public class PrizeCrownHolderUiControl : LayoutElementUiControl
    {
        protected ControlNode _crownItemHolder;
        protected BitmapTextNode _crownValueTxt;
        public PrizeCrownHolderUiControl(BoundsLayoutElementNode rootNode)
               : base(rootNode)
        {
        }

        public void AttachUiControl(UiControl control)
        {
            // Added with AddChild rather than as a layout element, unlike the layout overload on
            // the chest icon widget.
            _crownItemHolder.AddChild(control);
        }
         public void SetCrownsCount(string text)
        {
            // Takes preformatted text, so the caller decides how the count is written.
            _crownValueTxt.TextRenderer.Text = text;
        }
        protected override void InitializeComponents()
        {
            _crownItemHolder = _sceneObject.FindById<ControlNode>("crownItemHolder");
            _crownValueTxt = _sceneObject.FindById<BitmapTextNode>("crownValueTxt");
            base.InitializeComponents();
        }
    }
}
