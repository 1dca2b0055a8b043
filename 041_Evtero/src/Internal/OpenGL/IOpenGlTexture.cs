using Evtero.Internal.OpenGL.States;
using OpenTK.Graphics.ES20;

namespace Evtero.Internal.OpenGL
{
    /// <summary>
    /// Provides information about GL texture and its nuances relevant to this library.
    /// </summary>
    internal interface IOpenGlTexture
    {
        /// <summary>
        /// Target used when binding and setting parameters on this texture.
        /// </summary>
        TextureTarget TextureTarget { get; }
        /// <summary>
        /// Query name that reads back which texture is bound to TextureTarget, so the current
        /// binding can be saved and restored.
        /// </summary>
        GetPName TextureBinding { get; }
        /// <summary>
        /// Returned by value because OpenglTextureContext is a struct, so changes to the copy do
        /// not reach the texture.
        /// </summary>
        OpenglTextureContext Context { get; }

        /// <summary>
        /// lastUnitUsed is the unit the texture was last applied on, -1 when it has not been
        /// applied yet.
        /// </summary>
        void ApplyTexParam(int lastUnitUsed, OpenGlSamplerState samplerState);
    }
}
