/*
 * Exposes one read-write saturation scale for a saturation effect.
 */
using System;

namespace Evtero.Graphics.Effects
{
    public interface ISaturation
    {
        Single SaturationScale { get; set; }
    }
}
