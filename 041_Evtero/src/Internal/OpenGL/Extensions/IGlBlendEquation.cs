namespace Evtero.Internal.OpenGL.Extensions
{
    /// <summary>
    /// An interface to support <b>GL_OES_blend_equation_separate</b>.
    /// </summary>
    public interface IGlBlendEquation
    {
        /// <summary>
        /// No-op if not supported, blend ops seprately if supported.
        /// </summary>
        /// <param name="colorMode">Blend equation for the color channels.</param>
        /// <param name="alphaMode">Blend equation for the alpha channel.</param>
        void BlendEquation(
            int colorMode,
            int alphaMode);
    }
}
