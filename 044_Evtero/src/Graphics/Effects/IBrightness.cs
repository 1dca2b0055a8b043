/*
 * Exposes one read-write brightness factor for a brightness effect.
 */
using System;

namespace Evtero.Graphics.Effects
{
    public interface IBrightness
    {
        Single BrightnessFactor { get; set; }
    }
}
