/*
 * Bit flags for tile properties; PassLess is the only flag besides None.
 */
using System;

namespace Evtero.Scene.V3.Iso
{
    [Flags]
    public enum TileFlags
    {
        None = 0,
        PassLess = 1
    }
}
