/*
 * Base for render-target views backed by an OpenGL framebuffer: it stores the framebuffer id and
 * leaves scissor, viewport and projection handling to each subclass.
 */
using Evtero.Graphics;

namespace Evtero.Internal.OpenGL
{
    public abstract class OpenGlAbstractTargetView : RenderTarget2DView
    {
        public readonly int FrameBufferId;

        public abstract void SetScissor(ref Rectangle scissor);
        public abstract void SetViewPort(ref ViewPort viewport);
        public abstract void ProcessProjection(ref Matrix4D projection);

        protected OpenGlAbstractTargetView(int frameBufferId, int width, int height) : base(width, height)
        {
            FrameBufferId = frameBufferId;
        }
    }
}
