using System;
using System.Runtime.CompilerServices;
using Evtero.Graphics.Buffers;

namespace Evtero.Graphics {
    public static class DeviceContextExt {
        /// <summary>
        /// Uploads one parameter block (an effect's parameters struct) to the program.
        /// </summary>
        public static unsafe void SetData<T>(this IDeviceContext context, AbstractProgram program, ref T data)
            where T : unmanaged {
            fixed (T* ptr = &data) {
                context.SetData(program, Unsafe.SizeOf<T>(), (IntPtr) ptr);
            }
        }

        /// <summary>
        /// Uploads count bytes of the array into the buffer; the array is pinned only for the call.
        /// </summary>
        public static unsafe void SetData<T>(this IDeviceContext context, DataBuffer buffer, int count, T[] data)
            where T : unmanaged {
            fixed (T* ptr = data) {
                context.SetData(buffer, count, (IntPtr) ptr);
            }
        }
    }
}
