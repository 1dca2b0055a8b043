/*
 * Pairs an OpenGL framebuffer object id with the render target view's width and height.
 */
using Evtero.Graphics;

namespace Evtero.Internal.OpenGL
{
    public class OpenGlRenderTargetView : RenderTarget2DView
    {
        public readonly int FrameBufferId;
        
        public OpenGlRenderTargetView(int frameBufferId, int width, int height) : base(width, height)
        {
            FrameBufferId = frameBufferId;
        }
    }
}
