/*
 * Edge mask settings: an enable flag, edge, smooth step, a texture, and a TransformOrigin2D by
 * ref.
 */
using System;

namespace Evtero.Graphics.Effects
{
    public interface IEdgeMask
    {
        Boolean Enable { get; set; }

        Single Edge { get; set; }

        Single SmoothStep { get; set; }

        void SetTexture(Texture2D texture);

        void SetParameters(ref TransformOrigin2D transform);
    }
}
