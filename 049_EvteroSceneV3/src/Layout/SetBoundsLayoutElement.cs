/*
 * Layout element that copies its size into an attached node's bounding rectangle whenever its
 * element rectangle changes.
 */
using Evtero.Layouts;

namespace Evtero.Scene.V3.Layout
{
    public class SetBoundsLayoutElement : PrefferedSizeLayoutElement
    {
        public AbstractNode Node;

        protected override void OnElementRectChanged()
        {
            if (this.Node != null)
            {
                // The casts truncate the size to whole units.
                Node.BoundingRect.Width = (int)Size.Width;
                Node.BoundingRect.Height = (int)Size.Height;
            }

            base.OnElementRectChanged();
        }
    }
}
