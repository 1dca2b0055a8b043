/*
 * Flags choosing which buffers to clear; All is 7, the three combined.
 */
using System;

namespace Evtero.Graphics
{
    [Flags]
    public enum ClearPlane
    {
        Color = 1 << 0,
        Depth = 1 << 1,
        Stencil = 1 << 2,
        All = Color | Depth | Stencil,
    }
}
