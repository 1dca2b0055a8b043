/*
 * Fades by drawing one filled rectangle over the whole projection plane, with its alpha rising
 * with progress, under non-premultiplied alpha blending.
 */
using Evtero.Components;
using Evtero.Components.Fade;
using Evtero.Graphics;
using Evtero.Graphics.Primitives;
using Evtero.Graphics.States;
using Evtero.Tools.Renderers;

namespace Evtero.Renderers
{
    public class ProjectionRectangleFadeRenderer : AbstractFadeRenderer<FilledRectangle, PrimitiveRender<FilledRectangle>>
    {
        public ProjectionRectangleFadeRenderer(RenderSupport renderSupport) : base(renderSupport,
            new FilledRectangle(0, 0))
        { }

        public override void Render(RenderContext renderContext, ref Vector2D position, ref Vector2D origin,
            ref Matrix2D transform, ref Color color, FadeStatus status, float progress)
        {
            ComputePlanes(renderContext, out var projPlane);

            Primitive.SetSize(projPlane.Width, projPlane.Height);
            var pixelOrigin = origin;
            // Subtracting the plane's X and Y from the origin shifts the rectangle by that corner
            // so it lines up with the plane.
            pixelOrigin.X -= projPlane.X;
            pixelOrigin.Y -= projPlane.Y;
            var pixelColor = color;
            // Progress maps linearly to alpha: 0 is clear, 1 gives 255, and 0.5 gives 127 because
            // the cast truncates 127.5.
            pixelColor.A = (byte)(progress * 255);

            // The blend state is pushed for this one draw and popped after it, so the caller's
            // states are restored.
            renderContext.BatchStateManager.PushStates(RenderSupport.BlendStatesManager.NonPremultAlphaBlend);
            PrimitiveRender.Render(renderContext.MeshBatch, Primitive, ref position,
                ref pixelOrigin, ref transform, ref pixelColor);
            renderContext.BatchStateManager.PopStates();
        }
    }
}
