/*
 * Occlusion settings: a center point and an edge value.
 */
using System;

namespace Evtero.Graphics.Effects
{
    public interface IOcclusion
    {
        Vector2D Center { get; set; }

        Single Edge { get; set; }
    }
}
