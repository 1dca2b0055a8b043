/*
 * An OpenGL framebuffer view that flips top-left-origin rectangles into GL's bottom-left window
 * coordinates and leaves the projection untouched.
 */
using Evtero.Graphics;
using OpenTK.Graphics.ES20;

namespace Evtero.Internal.OpenGL
{
    public class OpenGlFrameBufferView : OpenGlAbstractTargetView
    {
        #region OpenGlFrameBuffer

        public OpenGlFrameBufferView(int frameBufferId, int width, int height)
            : base(frameBufferId, width, height) { }

        public override void SetScissor(ref Rectangle scissor)
        {
            // Flips Y. With Height 600, Y 100 and height 200, GL y is 600 - 100 - 200 = 300.
            GL.Scissor(scissor.X, Height - scissor.Y - scissor.Height, scissor.Width, scissor.Height);
        }

        public override void SetViewPort(ref ViewPort viewPort)
        {
            // The same flip as the scissor, applied to the viewport's Top.
            GL.Viewport(viewPort.Left, Height - viewPort.Top - viewPort.Height, viewPort.Width, viewPort.Height);
        }

        /// <summary>
        /// The projection is left as given.
        /// </summary>
        public override void ProcessProjection(ref Matrix4D projection) { }

        #endregion
    }
}
