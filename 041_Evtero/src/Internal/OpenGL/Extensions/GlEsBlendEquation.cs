/*
 * Passes the colour and alpha modes unchanged to BlendEquationSeparate through the ES 2.0
 * bindings.
 */
using OpenTK.Graphics.ES20;


namespace Evtero.Internal.OpenGL.Extensions
{
    internal class GlEsBlendEquation : IGlBlendEquation
    {
        public void BlendEquation(int colorMode, int alphaMode)
        {
            GL.BlendEquationSeparate((BlendEquationMode)colorMode, (BlendEquationMode)alphaMode);
        }
    }
}
