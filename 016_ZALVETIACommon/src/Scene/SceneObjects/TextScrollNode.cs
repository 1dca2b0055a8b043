using Evtero.Scene.V3;
using Slots.Common.Screen;

namespace ZALVETIA.Common.Scene.SceneObjects
{
    /// <summary>
    /// One row of a reel scroll: a control of its own scene that shows the row's text.
    /// </summary>
    public abstract class TextScrollNode : UiControl
    {
        protected TextScrollNode(ContainerNode rootNode) : base(rootNode)
        {
        }

        public abstract string Text { set; }
    }
}
