/*
 * A layout element whose preferred size is the fixed PrefferedSize field, converted to floating
 * point.
 */
using Evtero.Graphics;
using Evtero.Renderers;
using Evtero.Sprite;

namespace Evtero.Layouts
{
    public class PrefferedSizeLayoutElement : TransformLayoutElement
    {
        public Size PrefferedSize;

        protected override void GetPrefferedSize(out SizeF sizeF) => Evtero.Size.ToSizeF(ref PrefferedSize, out sizeF);
    }
}
