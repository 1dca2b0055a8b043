/*
 * Bit flags for width, height or both; All leaves out OnlyDefaultProjection.
 */
using System;

namespace Evtero.Scene.V3
{
    [Flags]
    public enum ProjectionSizeMode
    {
        None = 0x00,
        Width = 0x01,
        Height = 0x02,
        OnlyDefaultProjection = 0x04,
        All = Width | Height
    }
}
