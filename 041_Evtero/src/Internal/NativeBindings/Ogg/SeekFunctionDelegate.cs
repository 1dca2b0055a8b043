/*
 * Declares a Cdecl callback through which native code asks a managed instance to seek by offset
 * and whence.
 */
using System;
using System.Runtime.InteropServices;

namespace Evtero.Internal.NativeBindings.Ogg
{
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate int SeekFunctionDelegate(IntPtr instancePtr, long offset, int whence);
}
