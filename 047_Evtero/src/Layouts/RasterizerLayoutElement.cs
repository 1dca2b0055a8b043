/*
 * A layout element with a fixed preferred size that, on each rectangle change, moves its transform
 * and clips the rasterizer model to the element.
 */
using Evtero.Graphics;
using Evtero.Models;
using Evtero.Renderers;
using Evtero.Sprite;

namespace Evtero.Layouts
{
    public class RasterizerLayoutElement : TransformLayoutElement
    {
        public Size PrefferedSize;
        public Evtero.Models.RasterizerModel RasterizerModel;

        protected override void GetPrefferedSize(out SizeF sizeF) => Evtero.Size.ToSizeF(ref PrefferedSize, out sizeF);

        protected override void OnElementRectChanged()
        {
            base.OnElementRectChanged();

            // The scissor starts at the local origin, and the size is truncated, so a width of
            // 10.7 gives 10.
            if (RasterizerModel != null)
                RasterizerModel.Scissor = new Rectangle(0, 0, (int)Size.Width, (int)Size.Height);
        }
    }
}
