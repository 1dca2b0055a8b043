/*
 * Raises TextureReady with a Texture2D once a texture is available.
 */
using System;

namespace Evtero.Graphics
{
    public interface ITextureSource
    {
        event Action<Texture2D> TextureReady;
    }
}
