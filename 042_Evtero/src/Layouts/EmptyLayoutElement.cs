/*
 * A spacer element that reports the integer PrefferedSize as its preferred size and does nothing
 * when it is placed.
 */
namespace Evtero.Layouts
{
    public class EmptyLayoutElement : LayoutElement
    {
        public Size PrefferedSize;

        protected override void GetPrefferedSize(out SizeF sizeF)
        {
            Evtero.Size.ToSizeF(ref PrefferedSize, out sizeF);
        }

        protected override void OnElementRectChanged()
        {
        }
    }
}
