/*
 * Layout element that writes its size, truncated to int, into the width and height of an attached
 * widget's touchable area whenever its element rectangle changes.
 */
using Evtero.Layouts;
using Evtero.Scene.V3.Widgets;

namespace Evtero.Scene.V3.Layout
{
    public class SetTouchAreaLayoutElement : PrefferedSizeLayoutElement
    {
        public WidgetNode Node;

        protected override void OnElementRectChanged()
        {
            if (this.Node != null)
            {
                Node.TouchableArea.Width = (int)Size.Width;
                Node.TouchableArea.Height = (int)Size.Height;
            }

            base.OnElementRectChanged();
        }
    }
}
