/*
 * Passes the colour and alpha modes straight to the ES 3.0 BlendEquationSeparate, casting each int
 * to the enum.
 */
using OpenTK.Graphics.ES30;


namespace Evtero.Internal.OpenGL.Extensions
{
    internal class GlBlendEquation : IGlBlendEquation
    {
        public void BlendEquation(int colorMode, int alphaMode)
        {
            GL.BlendEquationSeparate((BlendEquationMode)colorMode, (BlendEquationMode)alphaMode);
        }
    }
}
