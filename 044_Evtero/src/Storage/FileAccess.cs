/*
 * A flag set in which ReadWrite (3) is the union of Read (1) and Write (2).
 */
using System;

namespace Evtero.Storage
{
    [Flags]
    public enum FileAccess
    {
        Read = 1,
        Write = 2,
        ReadWrite = 3
    }
}
