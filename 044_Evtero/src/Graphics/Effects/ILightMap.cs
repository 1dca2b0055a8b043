/*
 * Light map settings: center and spot size as Vector2D, diffuse and ambient ColorF, and a blur
 * radius and multiplier.
 */
using System;

namespace Evtero.Graphics.Effects
{
    public interface ILightMap
    {
        Vector2D Center { get; set; }

        Vector2D SpotSize { get; set; }

        ColorF DiffuseColor { get; set; }

        ColorF AmbientColor { get; set; }

        Int32 BlurRadius { get; set; }

        Single BlurMultiplier { get; set; }
    }
}
