/*
 * Ties a layout element to a sprite renderer: the preferred size is the size of the frame now
 * shown, and each new layout rectangle is pushed back as the renderer's size.
 */
using Evtero.Components;
using Evtero.Content;
using Evtero.Graphics;
using Evtero.Models;
using Evtero.Renderers;
using Evtero.Sprite;

namespace Evtero.Layouts
{
    public class SpriteLayoutElement : TransformLayoutElement
    {
        public AbstractSpriteRenderer SpriteRenderer;

        protected override void GetPrefferedSize(out SizeF sizeF)
        {
            var frameSheet = SpriteRenderer?.SpriteFrameSheet;
            if (frameSheet != null)
            {
                // Frame indexes FrameArray directly, so it must lie within the sheet's frames.
                var frame = frameSheet.FrameArray[SpriteRenderer.Frame];
                sizeF.Width = frame.Width;
                sizeF.Height = frame.Height;
            }
            else
                sizeF = SizeF.Empty;
        }

        protected override void OnElementRectChanged()
        {
            base.OnElementRectChanged();

            // The base call moves the transform before the renderer is resized.
            if (SpriteRenderer != null)
                SpriteRenderer.Size = new Size(Size);
        }
    }
}
