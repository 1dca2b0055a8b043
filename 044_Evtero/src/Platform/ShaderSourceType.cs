/*
 * A byte-sized flag set in which Cache (3) equals Compilation (1) | Load (2).
 */
using System;

namespace Evtero.Platform
{
    [Flags]
    public enum ShaderSourceType : Byte
    {
        Compilation = 1,
        Load = 2,
        Cache = 3
    }
}
