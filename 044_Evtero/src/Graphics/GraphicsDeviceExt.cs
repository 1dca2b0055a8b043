/*
 * Lets managed arrays of unmanaged elements be uploaded as index or vertex buffers by pinning each
 * array and passing its address to the device's pointer-taking overloads.
 */
using System;
using Evtero.Graphics.Buffers;

namespace Evtero.Graphics {
    public static class GraphicsDeviceExt {
        public static unsafe IndexBufferView CreateIndexBuffer<T>(this IGraphicsDevice device, IndexSize size,
            int indexCount, BufferUsage usage, T[] data)
            where T : unmanaged {
            // The array stays pinned only inside this block, so the device must read the data
            // before the call returns; a null or empty array yields a null pointer.
            fixed (T* ptr = data) {
                return device.CreateIndexBuffer(size, indexCount, usage, (IntPtr) ptr);
            }
        }

        public static unsafe VertexBufferView CreateVertexBuffer<T>(this IGraphicsDevice device, int stride,
            int vertexCount, BufferUsage usage, T[] data)
            where T : unmanaged {
            fixed (T* ptr = data) {
                return device.CreateVertexBuffer(stride, vertexCount, usage, (IntPtr) ptr);
            }
        }
    }
}
