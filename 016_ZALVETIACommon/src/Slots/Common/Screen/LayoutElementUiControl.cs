using Evtero.Layouts;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Layout;

namespace Slots.Common.Screen
{
    /// <summary>
    /// A control that a layout group places: its layout element takes the size of the control's bounds.
    /// </summary>
    public class LayoutElementUiControl : UiControl, ILayoutElementHolder
    {
        public readonly BoundsLayoutElement LayoutElement;

        public LayoutElementUiControl(AbstractNode root)
            : base(root)
        {
            LayoutElement = new BoundsLayoutElement { Node = this };
        }

        public ILayoutElement LayoutElementInterface => LayoutElement;
    }

    /// <summary>
    /// A layout element control that shows one text.
    /// </summary>
    public class TextLayoutElementUiControl : LayoutElementUiControl
    {
        public TextLayoutElementUiControl(AbstractNode root)
            : base(root)
        {
        }
    }

    /// <summary>
    /// A control whose scene is a layout: it lays its elements out as it updates.
    /// </summary>
    public class LayoutUiControl : UiControl
    {
        public LayoutUiControl(AbstractNode root)
            : base(root)
        {
        }
    }
}
