/*
 * Base for sprite renderers: it holds the frame sheet, the chosen frame index, alignment and
 * target size, and leaves subclasses to report drawing size and scale and to draw into a quad
 * batch.
 */
using Evtero.Sprite;
using Evtero.Graphics.Batching;

namespace Evtero.Renderers
{
    public abstract class AbstractSpriteRenderer
    {
        public SpriteFrameSheet SpriteFrameSheet;
        public int Frame;

        public VAlignment VerticalAlignment;
        public HAlignment HorizontalAlignment;
        public Size Size;

        public abstract void GetDrawingSize(out Size size);
        public abstract void GetDrawingScale(out Vector2D scale);
        public abstract void Draw(Vector2D position, Vector2D origin, Matrix2D transform, Color color, IQuadBatch quadBatch);
    }
}
