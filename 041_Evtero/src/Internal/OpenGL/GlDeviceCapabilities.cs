/*
 * Declares a bit-flag enum of GL device capabilities whose only member is BgraExt.
 */
using System;

namespace Evtero.Internal.OpenGL;

[Flags]
internal enum GlDeviceCapabilities {
    BgraExt = 0x0400
}
