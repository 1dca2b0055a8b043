/*
 * Gives each instance a normal GCHandle to itself, whose IntPtr form can pass through native code
 * and come back through Cast. The handle keeps the object reachable, so only Dispose(true), which
 * frees the handle, lets the object be collected.
 */
using System;
using System.Runtime.InteropServices;

namespace Evtero.Utils
{
    public abstract class NativeObject : Disposable
    {
        public readonly IntPtr Handle;

        protected NativeObject()
        {
            Handle = GCHandle.ToIntPtr(GCHandle.Alloc(this));
        }

        public static T Cast<T>(IntPtr pointer)
        {
            return (T)GCHandle.FromIntPtr(pointer).Target;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                GCHandle.FromIntPtr(Handle).Free();
            }
        }
    }
}
