/*
 * Blur settings: radius and radius multiplier, direction, texture function, color and alpha
 * multiplier, each with get and set.
 */
using System;

namespace Evtero.Graphics.Effects
{
    public interface IBlur
    {
        Single RadiusMultiplier { get; set; }

        int Radius { get; set; }

        BlurMode Mode { get; set; }

        TextureFunction Function { get; set; }

        Color Color { get; set; }

        Single AlphaMultiplier { get; set; }
    }
}
