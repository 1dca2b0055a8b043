/*
 * Wraps one TextureRenderer in a scene node. Its stretch settings, source frame and size are
 * exposed through the static property map, and it is drawn with the node's world transform and
 * color. The reported bounds come from the renderer's drawing size, anchored at the local origin.
 */
using Evtero.Components;
using Evtero.Graphics;
using Evtero.Renderers;

namespace Evtero.Scene.V3
{
    public class TextureRendererNode : AbstractNode
    {
        public static readonly PropertyMap PropertyMap =
            RegisterProperties(new PropertyMap());

        public readonly TextureRenderer TextureRenderer;

        public override PropertyMap GetPropertyMap()
        {
            return PropertyMap;
        }

        protected static PropertyMap RegisterProperties(PropertyMap map)
        {
            // The enums are exposed as ints: the setter casts the int to StretchMode, the getter
            // casts back, and the default is 0.
            map.Register<TextureRendererNode, int>(
                "StretchMode",
                (o, v) => o.TextureRenderer.StretchMode = (StretchMode) v,
                o => (int) o.TextureRenderer.StretchMode,
                0);

            map.Register<TextureRendererNode, int>(
                "StretchDirection",
                (o, v) => o.TextureRenderer.StretchDirection = (StretchDirection) v,
                o => (int) o.TextureRenderer.StretchDirection,
                0);

            map.Register<TextureRendererNode, Rectangle>(
                "SourceFrame",
                (o, v) => o.TextureRenderer.SourceFrame = v,
                o => o.TextureRenderer.SourceFrame,
                default);

            map.Register<TextureRendererNode, Size>(
                "Size",
                (o, v) => o.TextureRenderer.Size = v,
                o => o.TextureRenderer.Size,
                default);

            return AbstractNode.RegisterProperties(map);
        }

        public TextureRendererNode(Game game) : base(game)
        {
            TextureRenderer = new TextureRenderer();
        }

        /// <summary>
        /// The option is not consulted. Bounds always start at (0,0) and take their width and
        /// height from the renderer, so a drawing size of 64x32 yields {0, 0, 64, 32}.
        /// </summary>
        protected override void GetBoundingRect(BoundsCalculateOption option, out Rectangle bounds)
        {
            TextureRenderer.GetDrawingSize(out var drawingSize);

            bounds.X = 0;
            bounds.Y = 0;
            bounds.Width = drawingSize.Width;
            bounds.Height = drawingSize.Height;
        }

        /// <summary>
        /// Position, origin, transform matrix and color all come from the world transform, so
        /// parent transforms apply. Output goes to the render context's quad batch.
        /// </summary>
        public override void Draw(RenderContext renderContext)
        {
            TextureRenderer.Draw(
                TransformModel.WorldTransform.Position,
                TransformModel.WorldTransform.Origin,
                TransformModel.WorldTransform.Transform,
                TransformModel.WorldColor,
                renderContext.QuadBatch);
        }
    }
}
