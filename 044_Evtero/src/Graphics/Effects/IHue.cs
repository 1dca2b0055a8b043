/*
 * Exposes one read-write hue angle for a hue effect.
 */
using System;

namespace Evtero.Graphics.Effects
{
    public interface IHue
    {
        Single HueAngle { get; set; }
    }
}
