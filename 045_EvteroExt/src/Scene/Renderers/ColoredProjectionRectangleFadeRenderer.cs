/*
 * Renders a fade as a filled rectangle in a fixed color scaled by the fade progress. Each call
 * takes its rectangle from ComputePlanes and resizes the shared primitive to match. It then draws
 * the primitive with non-premultiplied alpha blending, pushed only around that one draw.
 */
using Evtero.Components.Fade;
using Evtero.Graphics;
using Evtero.Graphics.Primitives;
using Evtero.Scene.V3.Widgets;
using Evtero.Tools.Renderers;
using Evtero.Renderers;

namespace Evtero.Ext.Scene.Renderers
{
	public class ColoredProjectionRectangleFadeRenderer : AbstractFadeRenderer<FilledRectangle, PrimitiveRender<FilledRectangle>>
	{
        readonly Color _color;

        public ColoredProjectionRectangleFadeRenderer(RenderSupport renderSupport, Color color)
            : base(renderSupport, new FilledRectangle(0, 0))
        {
            _color = color;
        }

        public override void Render(RenderContext renderContext, ref Vector2D position, ref Vector2D origin, ref Matrix2D transform, ref Color color, FadeStatus status, float progress)
        {
            RectangleF rect;
            ComputePlanes(renderContext, out rect);
            Primitive.SetSize(rect.Width, rect.Height);
            // The primitive starts at (0, 0), so the rectangle's offset is subtracted from the
            // origin to place it at rect.X, rect.Y.
            Vector2D shiftedOrigin = origin;
            shiftedOrigin.X -= rect.X;
            shiftedOrigin.Y -= rect.Y;

            // All four channels are overwritten, so the result depends only on _color and
            // progress. Progress 0.5 with (200, 100, 0, 255) gives (100, 50, 0, 127).
            var fadedColor = color;
            fadedColor.R = (byte)(progress * _color.R);
            fadedColor.G = (byte)(progress * _color.G);
            fadedColor.B = (byte)(progress * _color.B);
            fadedColor.A = (byte)(progress * _color.A);

            renderContext.BatchStateManager.PushStates(RenderSupport.BlendStatesManager.NonPremultAlphaBlend);
            PrimitiveRender.Render(renderContext.MeshBatch, Primitive, ref position, ref shiftedOrigin, ref transform, ref fadedColor);
            renderContext.BatchStateManager.PopStates();
        }
   }
}
