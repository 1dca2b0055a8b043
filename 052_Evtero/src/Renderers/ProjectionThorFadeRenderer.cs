/*
 * Draws a fade transition as a ring primitive sized from the render planes, with blending turned
 * off. Its second parameter grows from 0 to the full radius as progress goes from 0 to 1.
 */
using System;
using Evtero.Components.Fade;
using Evtero.Graphics;
using Evtero.Graphics.Primitives;
using Evtero.Tools.Renderers;

namespace Evtero.Renderers
{
    public class ProjectionThorFadeRenderer : AbstractFadeRenderer<Thor, PrimitiveRender<Thor>>
    {
        public ProjectionThorFadeRenderer(RenderSupport renderSupport, int segments)
            : base(renderSupport, new Thor(0f, 0f, segments))
        { }

        public override void Render(RenderContext renderContext, ref Vector2D position, ref Vector2D origin, 
            ref Matrix2D transform, ref Color color, FadeStatus status, float progress)
        {
            RectangleF renderPlanes;
            ComputePlanes(renderContext, out renderPlanes);

            // Half the diagonal, so a circle of this radius around the plane centre covers the
            // whole rectangle.
            float length = (float)Math.Sqrt(renderPlanes.Width * renderPlanes.Width + renderPlanes.Height * renderPlanes.Height) / 2f;
            float innerRadius = progress * length;

            Primitive.SetParameters(length, innerRadius);
            Vector2D localOrigin = origin;
            // For example, planes at (0,0) sized 800×600 give length 500, so origin gains 100 on X
            // and 200 on Y.
            localOrigin.X -= renderPlanes.X + renderPlanes.Width / 2f - length;
            localOrigin.Y -= renderPlanes.Y + renderPlanes.Height / 2f - length;

            // The blend state is pushed and popped around the draw so later batches get their
            // previous blend state back.
            renderContext.BatchStateManager.PushStates(RenderSupport.BlendStatesManager.Disabled);

            PrimitiveRender.Render(renderContext.MeshBatch, Primitive, ref position, ref localOrigin, ref transform, ref color);

            renderContext.BatchStateManager.PopStates();
        }
    }
}
