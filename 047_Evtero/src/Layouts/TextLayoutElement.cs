/*
 * A layout element sized by a single-line text renderer: its preferred size is the laid-out text
 * bounds, and each new rectangle size is passed to the renderer.
 */
using Evtero.Renderers;

namespace Evtero.Layouts
{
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

        /// <summary>
        /// The bounds of the text as laid out; none when the text is empty and collapses.
        /// </summary>
        protected override void GetPrefferedSize(out SizeF sizeF)
        {
            // A missing renderer always gives an empty size; empty text gives one only with
            // collapsing on, otherwise TextBounds is still reported.
            if (TextRenderer == null || (CollapseEmptyText && string.IsNullOrEmpty(TextRenderer.Text)))
                sizeF = SizeF.Empty;
            else
                sizeF = TextRenderer.TextBounds;
        }

        protected override void OnElementRectChanged()
        {
            base.OnElementRectChanged();

            if (TextRenderer != null)
                ((ITextRenderer)TextRenderer).Size = new Size(Size);
        }
    }
}
