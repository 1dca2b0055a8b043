/*
 * Mask model flags where EnableNearest is Nearest plus bit 1, value 6.
 */
using Evtero.Models;
using System;

namespace Evtero.Models
{
    [Flags]
    public enum MaskModelFlags
    {
        Nearest = 1 << 2,
        EnableNearest = Nearest | 1 << 1,
    }
}
