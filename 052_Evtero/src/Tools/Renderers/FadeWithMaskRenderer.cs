/*
 * Draws a fade transition as a rectangle covering the current projection, passed through an
 * edge-mask effect. The mask texture is stretched over the same area, and its edge follows the
 * fade progress. The abstract base keeps the render support, the primitive and a
 * default-constructed struct renderer. It finds the visible planes from the projection at the top
 * of the batch state stack.
 */
using Evtero.Components.Fade;
using Evtero.Graphics;
using Evtero.Graphics.Effects;
using Evtero.Graphics.Primitives;
using Evtero.Graphics.States;
using Evtero.Renderers;

namespace Evtero.Tools.Renderers
{
    public abstract class AbstractFadeRenderer<TPrimitive, TRender> : IFadeRenderer where TRender : struct, IPrimitiveRender<TPrimitive>
    {
        protected readonly RenderSupport RenderSupport;
        protected TRender PrimitiveRender;
        public readonly TPrimitive Primitive;

        public abstract void Render(RenderContext renderContext, ref Vector2D position, ref Vector2D origin,
            ref Matrix2D transform, ref Color color, FadeStatus status, float progress);

        protected AbstractFadeRenderer(RenderSupport renderSupport, TPrimitive primitive)
        {
            RenderSupport = renderSupport;
            Primitive = primitive;
            PrimitiveRender = new TRender();
        }

        protected void ComputePlanes(RenderContext renderContext, out RectangleF planes)
        {
            // Falls back to the default projection when the top state sets none.
            ProjectionState projectionState =
                renderContext.BatchStateManager.PeekStates().ProjectionState ?? RenderSupport.DefaultProjectionState;
            planes = projectionState.Description.Planes;
        }
    }

    public class FadeWithMaskRenderer : AbstractFadeRenderer<FilledRectangle, PrimitiveRender<FilledRectangle>>
    {
        public readonly EdgeMask EdgeMask;

        public FadeWithMaskRenderer(RenderSupport renderSupport, Texture2D texture)
            : base(renderSupport, new FilledRectangle(0F, 0F))
        {
            EdgeMask = new EdgeMask(renderSupport)
            {
                SmoothStep = -0.03F
            };
            EdgeMask.SetTexture(texture);
        }

        public override void Render(RenderContext renderContext, ref Vector2D position, ref Vector2D origin,
            ref Matrix2D transform, ref Color color, FadeStatus status, float progress)
        {
            ComputePlanes(renderContext, out RectangleF planes);

            TransformOrigin2D parameters = default;
            parameters.Position = Vector2D.Zero;
            parameters.Origin = Vector2D.Zero;
            // Scaling by the planes size times the inverse texture size stretches the mask over
            // the whole area: planes 1280 wide and a 256-wide texture give an X scale of 5.
            Matrix2D.CreateScale(planes.Width * EdgeMask.Texture.InverseWidth, planes.Height * EdgeMask.Texture.InverseHeight, out parameters.Transform);
            EdgeMask.SetParameters(ref parameters);
            EdgeMask.Edge = progress;

            // Pushed and popped around the one draw, so the caller's states are restored
            // afterwards.
            renderContext.BatchStateManager.PushStates(RenderSupport.BlendStatesManager.NonPremultAlphaBlend, EdgeMask);
            // The rectangle is resized on each call to match the current planes.
            Primitive.SetSize(planes.Width, planes.Height);
            PrimitiveRender.Render(renderContext.MeshBatch, Primitive, ref position, ref origin, ref transform, ref color);
            renderContext.BatchStateManager.PopStates();
        }
    }
}
