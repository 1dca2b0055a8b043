/*
 * A layout element for a text block renderer: it reports a fixed preferred size, or none when
 * collapsing is on and there is no text, and passes each new rectangle size to the renderer for
 * both formatting and drawing.
 */
using Evtero.Graphics;
using Evtero.Renderers;
using Evtero.Sprite;

namespace Evtero.Layouts
{
    public class TextBlockLayoutElement : TransformLayoutElement
    {
        protected enum TextFlagsBits
        {
            /// <summary>
            /// Bit 2 of the flag word shared with the base; the text line element uses the same
            /// bit.
            /// </summary>
            CollapseEmptyText = 1 << 2,
        }

        public TextBlockRenderer TextBlockRenderer;
        public Size PrefferedSize;

        public bool CollapseEmptyText
        {
            get => IsFlagSet((uint)TextFlagsBits.CollapseEmptyText);
            set => SetFlagsBits(value, (uint)TextFlagsBits.CollapseEmptyText);
        }

        /// <summary>
        /// The given preferred size; none when the text is empty and collapses.
        /// </summary>
        protected override void GetPrefferedSize(out SizeF sizeF)
        {
            // With collapsing on, a missing renderer counts as empty text; with it off, the fixed
            // size is used even without a renderer.
            if (CollapseEmptyText && (TextBlockRenderer == null || string.IsNullOrEmpty(TextBlockRenderer.Text)))
                sizeF = SizeF.Empty;
            else
                Evtero.Size.ToSizeF(in PrefferedSize, out sizeF);
        }

        protected override void OnElementRectChanged()
        {
            base.OnElementRectChanged();

            if (TextBlockRenderer != null)
            {
                // Formatting bounds and drawn size both take the element's new size.
                TextBlockRenderer.FormatBounds = new Size(Size);
                TextBlockRenderer.Size = new Size(Size);
            }
        }
    }
}
