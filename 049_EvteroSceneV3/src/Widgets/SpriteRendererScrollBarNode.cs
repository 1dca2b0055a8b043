/*
 * Scroll bar node that draws one extra sprite after its base drawing, using the node's world
 * transform and color. The sprite's thickness is set at initialization from the bar's own size, or
 * from its parent's size when the bar has none. Its length along the bar follows the page size
 * each time the value changes.
 */
using System.Threading.Tasks;
using Evtero.Graphics;
using Evtero.Renderers;
using Evtero.Utils;

namespace Evtero.Scene.V3.Widgets
{
    public class SpriteRendererScrollBarNode : AbstractScrollBarNode
    {
        protected readonly AbstractSpriteRenderer AbstractSpriteRenderer;

        public SpriteRendererScrollBarNode(Game game, AbstractBarStrategy strategy, Direction direction,
            AbstractSpriteRenderer spriteRenderer) : base(game, strategy, direction)
        {
            AbstractSpriteRenderer = spriteRenderer;
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            Init();
        }

        protected override Task OnInitializeAsync()
        {
            Init();
            return base.OnInitializeAsync();
        }

        private void Init()
        {
            // Example: a horizontal bar with zero size inside a 300x20 parent gives the sprite a
            // height of 20.
            var size = BoundingRect.ToSize();
            if (Parent != null && Size.IsValueZero(ref size))
            {
                size = _parent.BoundingRect.ToSize();
            }

            switch (Direction)
            {
                case Direction.horizontal:
                    AbstractSpriteRenderer.Size.Height = size.Height;
                    break;
                case Direction.vertical:
                    AbstractSpriteRenderer.Size.Width = size.Width;
                    break;
            }
        }

        protected override void OnValueChange(float position, int pageSize, int contentSize)
        {
            // Base handling runs first; then, for example, a vertical bar with a page size of 120
            // gets a sprite 120 high.
            base.OnValueChange(position, pageSize, contentSize);

            switch (Direction)
            {
                case Direction.horizontal:
                    AbstractSpriteRenderer.Size.Width = pageSize;
                    break;
                case Direction.vertical:
                    AbstractSpriteRenderer.Size.Height = pageSize;
                    break;
            }
        }

        public override void Draw(RenderContext renderContext)
        {
            // The base draws first, so the sprite goes on top through the render context's quad
            // batch.
            base.Draw(renderContext);

            AbstractSpriteRenderer.Draw(
                TransformModel.WorldTransform.Position,
                TransformModel.WorldTransform.Origin,
                TransformModel.WorldTransform.Transform,
                TransformModel.WorldColor,
                renderContext.QuadBatch);
        }
    }
}
