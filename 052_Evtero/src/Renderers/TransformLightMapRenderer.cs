/*
 * Before the base light-map pass runs, converts the light's position and scale into the light
 * map's local space, divides both by LightMapRenderSize, and stores the results in the base's
 * Center and SpotSize.
 */
using Evtero.Graphics;

namespace Evtero.Renderers
{
    public class TransformLightMapRenderer : LightMapRenderer
    {
        public TransformOrigin2D LightTransform;

        public TransformOrigin2D LightMapRenderTransform;

        public Size LightMapRenderSize;

        public Size SpotRenderSize;

        public TransformLightMapRenderer(RenderSupport renderSupport)
            : base(renderSupport)
        { }

        protected override void DoRender(RenderContext renderContext)
        {
            Vector2D localPosition = new Vector2D();

            // 位置转换

            TransformOrigin2D.InvertTransformVector(ref LightMapRenderTransform, ref LightTransform.Position, out localPosition);

            // Holds the reciprocal of the map size. For example, a 512×256 map and a local
            // position of (256, 64) give Center (0.5, 0.25).
            Vector2D complementSize;
            complementSize.X = 1f / LightMapRenderSize.Width;
            complementSize.Y = 1f / LightMapRenderSize.Height;

            Vector2D.Multiply(ref localPosition, ref complementSize, out localPosition);

            // 缩放转换

            Vector2D localScale;
            // Combines the scale taken from the map transform with the light's transform, then
            // normalises the result by the map size like the position.
            Matrix2D.ExtractInvScale(ref LightMapRenderTransform.Transform, out localScale);

            Matrix2D.Multiply(ref LightTransform.Transform, ref localScale, out localScale);
            Vector2D.Multiply(ref localScale, ref complementSize, out localScale);

            // 最终结果

            SpotSize = new Vector2D(SpotRenderSize.Width * localScale.X, SpotRenderSize.Height * localScale.Y);
            // Center and SpotSize are both assigned before base.DoRender is called.
            Center = localPosition;

            base.DoRender(renderContext);
        }
    }
}
