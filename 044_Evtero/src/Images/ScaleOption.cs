/*
 * Scaling flags; Scale | Proportional gives 0x6.
 */
using System;

namespace Evtero.Images
{
    [Flags]
    public enum ScaleOption
    {
        None = 0,

        Scale = 0x2,

        Proportional = 0x4
    }
}
