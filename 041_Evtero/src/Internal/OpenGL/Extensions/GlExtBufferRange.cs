/*
 * Maps buffer ranges through the EXT entry point and unmaps through the OES one; offset and length
 * are widened to IntPtr.
 */
using System;
using OpenTK.Graphics.ES20;


namespace Evtero.Internal.OpenGL.Extensions
{
    internal class GlExtBufferRange : IGlMapBufferRange
    {
        public IntPtr MapBufferRange(int target, int offset, int length, int accessMode)
        {
            return GL.Ext.MapBufferRange((All)target, new IntPtr(offset), new IntPtr(length), accessMode);
        }

        public void UnMapBuffer(int target)
        {
            GL.Oes.UnmapBuffer((All)target);
        }
    }
}
