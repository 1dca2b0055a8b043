/*
 * Pairs a delegate with a native function pointer made from it. The delegate is kept in a field so
 * the garbage collector cannot reclaim it while native code may still call the pointer.
 */
using System.Runtime.InteropServices;
using System;

namespace Evtero.Utils
{
    public class DelegatePointer<T> where T : class
    {
        public readonly T Delegate;
        public readonly IntPtr Pointer;

        public DelegatePointer(T deleg)
        {
            Delegate = deleg;
            Pointer = Marshal.GetFunctionPointerForDelegate(deleg);
        }

        /// <summary>
        /// Each conversion builds a new instance with its own pointer.
        /// </summary>
        public static implicit operator DelegatePointer<T>(T del)
        {
            return new DelegatePointer<T>(del);
        }
    }
}
