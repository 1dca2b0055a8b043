/*
 * Displacement settings: an enable flag, strength, offset, U and V address modes, a texture, and a
 * TransformOrigin2D passed by ref.
 */
using System;

namespace Evtero.Graphics.Effects
{
    public interface IDisplacement
    {
        Boolean Enable { get; set; }

        Single Strength { get; set; }

        Single Offset { get; set; }

        States.TextureAddressMode UAddressMode { get; set; }

        States.TextureAddressMode VAddressMode { get; set; }

        void SetTexture(Texture2D texture);

        void SetParameters(ref TransformOrigin2D transform);
    }
}
