/*
 * Declares a Cdecl callback that native code calls with an instance pointer and that returns a
 * pointer-sized value.
 */
using System;
using System.Runtime.InteropServices;

namespace Evtero.Internal.NativeBindings.Ogg
{
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate IntPtr TellFunctionDelegate(IntPtr instancePtr);
}
