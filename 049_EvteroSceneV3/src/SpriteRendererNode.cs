/*
 * Draws an AbstractSpriteRenderer at the node's world transform and color into the render
 * context's quad batch. It exposes Frame, HAlignment, VAlignment and Size as properties, with the
 * alignments stored as ints cast to their enums. Bounds are reported from the renderer's drawing
 * size.
 */
using Evtero.Components;
using Evtero.Graphics;
using Evtero.Renderers;

namespace Evtero.Scene.V3
{
    public class SpriteRendererNode : AbstractNode
    {
        public static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());

        public readonly AbstractSpriteRenderer SpriteRenderer;

        public override PropertyMap GetPropertyMap() => PropertyMap;

        protected static new PropertyMap RegisterProperties(PropertyMap map)
        {
            map.Register<SpriteRendererNode, int>("Frame", (o, v) => o.SpriteRenderer.Frame = v, o => o.SpriteRenderer.Frame, 0);
            map.Register<SpriteRendererNode, int>(nameof(HAlignment), (o, v) => o.SpriteRenderer.HorizontalAlignment = (HAlignment)v, o => (int)o.SpriteRenderer.HorizontalAlignment, 0);
            map.Register<SpriteRendererNode, int>(nameof(VAlignment), (o, v) => o.SpriteRenderer.VerticalAlignment = (VAlignment)v, o => (int)o.SpriteRenderer.VerticalAlignment, 0);
            // default(Size) is the initial value registered for the Size property.
            map.Register<SpriteRendererNode, Size>(nameof(Size), (o, v) => o.SpriteRenderer.Size = v, o => o.SpriteRenderer.Size, default(Size));

            return AbstractNode.RegisterProperties(map);
        }

        public SpriteRendererNode(Game game, AbstractSpriteRenderer spriteRenderer)
            : base(game)
        {
            SpriteRenderer = spriteRenderer;
        }

        /// <summary>
        /// The rectangle always starts at the local origin. For example, a drawing size of 32 by 16
        /// gives bounds of 0, 0, 32, 16, with no alignment offset applied here.
        /// </summary>
        protected override void GetBoundingRect(BoundsCalculateOption option, out Rectangle bounds)
        {
            SpriteRenderer.GetDrawingSize(out Size size);

            bounds.X = 0;
            bounds.Y = 0;
            bounds.Width = size.Width;
            bounds.Height = size.Height;
        }

        public override void Draw(RenderContext renderContext)
        {
            // Uses the world values held in TransformModel, so it reflects whatever the last
            // update or model calculation produced.
            SpriteRenderer.Draw(TransformModel.WorldTransform.Position,
                TransformModel.WorldTransform.Origin, TransformModel.WorldTransform.Transform,
                TransformModel.WorldColor,
                renderContext.QuadBatch);
        }
    }
}
