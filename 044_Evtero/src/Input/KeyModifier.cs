/*
 * Combinable modifier bits; for example, Alt | Control gives 0x5.
 */
using System;

namespace Evtero.Input
{
    [Flags]
    public enum KeyModifier
    {
        None = 0,

        Alt = 0x1,

        Shift = 0x2,

        Control = 0x4
    }
}
