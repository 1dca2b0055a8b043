/*
 * Forwards instanced drawing and attribute divisors to the EXT entry points, casting the int
 * primitive and index types to the ES 2.0 enum.
 */
using System;
using OpenTK.Graphics.ES20;


namespace Evtero.Internal.OpenGL.Extensions
{
    internal class GlExtInstancedArrays : IGlInstancedArrays
    {
        public void DrawElementsInstanced(int primitiveType, int count, int type, IntPtr indices, int primcount)
        {
            GL.Ext.DrawElementsInstanced((All)primitiveType, count, (All)type, indices, primcount);
        }

        public void VertexAttribDivisor(int location, int step)
        {
            GL.Ext.VertexAttribDivisor(location, step);
        }
    }
}
