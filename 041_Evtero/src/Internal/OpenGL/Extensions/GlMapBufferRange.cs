/*
 * Maps and unmaps buffer ranges with the core ES 3.0 calls; the access mode int is cast to the
 * access mask enum.
 */
using System;
using OpenTK.Graphics.ES30;


namespace Evtero.Internal.OpenGL.Extensions
{
    internal class GlMapBufferRange : IGlMapBufferRange
    {
        public IntPtr MapBufferRange(int target, int offset, int length, int accessMode)
        {
            return GL.MapBufferRange((BufferTarget)target, new IntPtr(offset), new IntPtr(length), (BufferAccessMask)accessMode);
        }

        public void UnMapBuffer(int target)
        {
            GL.UnmapBuffer((BufferTarget)target);
        }

    }
}
