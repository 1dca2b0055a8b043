/*
 * Forwards instanced drawing and attribute divisors to the NV entry points, casting the int
 * primitive and index types to the ES 2.0 enum.
 */
using System;
using OpenTK.Graphics.ES20;


namespace Evtero.Internal.OpenGL.Extensions
{
    internal class GlNvInstancedArrays : IGlInstancedArrays
    {
        public void DrawElementsInstanced(int primitiveType, int count, int type, IntPtr indices, int primcount)
        {
            GL.NV.DrawElementsInstanced((All)primitiveType, count, (All)type, indices, primcount);
        }

        public void VertexAttribDivisor(int location, int step)
        {
            GL.NV.VertexAttribDivisor(location, step);
        }
    }
}
