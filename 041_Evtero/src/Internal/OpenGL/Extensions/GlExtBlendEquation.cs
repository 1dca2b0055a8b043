/*
 * Sets the blend equation through the ES 2.0 bindings, with a separate path for the min and max
 * extension modes.
 */
using OpenTK.Graphics.ES20;


namespace Evtero.Internal.OpenGL.Extensions
{
    internal class GlExtBlendEquation : IGlBlendEquation
    {
    public void BlendEquation(int colorMode, int alphaMode)
        {
            // For min or max, the single-mode call sets both colour and alpha, so alphaMode is
            // ignored.
            if ((colorMode == (int)OpenTK.Graphics.ES20.All.MinExt) ||
                (colorMode == (int)OpenTK.Graphics.ES20.All.MaxExt))
            {
                GL.BlendEquation((BlendEquationMode)colorMode);
            }
            else
            {
                GL.BlendEquationSeparate((BlendEquationMode)colorMode, (BlendEquationMode)alphaMode);
            }
        }
    }
}
