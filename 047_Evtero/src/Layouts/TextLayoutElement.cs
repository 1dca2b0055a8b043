using Evtero.Renderers;

namespace Evtero.Layouts
{
    /// <summary>
    /// Passes the element size to the text renderer.
    /// </summary>
    public class TextLayoutElement : TransformLayoutElement
    {
        protected enum TextFlagsBits
        {
            CollapseEmptyText = 1 << 2,
        }

        public ITextLineRenderer TextRenderer;

        public bool CollapseEmptyText
        {
            get => IsFlagSet((uint)TextFlagsBits.CollapseEmptyText);
            set => SetFlagsBits(value, (uint)TextFlagsBits.CollapseEmptyText);
        }

        protected override void OnElementRectChanged()
        {
            base.OnElementRectChanged();

            if (TextRenderer != null)
                ((ITextRenderer)TextRenderer).Size = new Size(Size);
        }
    }
}
