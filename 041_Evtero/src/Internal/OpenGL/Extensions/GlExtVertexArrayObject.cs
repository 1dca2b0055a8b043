/*
 * Creates, binds and deletes one vertex array object at a time through the OES entry points of the
 * ES 2.0 bindings.
 */
using OpenTK.Graphics.ES20;


namespace Evtero.Internal.OpenGL.Extensions
{
    internal class GlExtVertexArrayObject : IGlVertexArrayObject
    {
        public unsafe int GenVertexArray()
        {
            int arrays;
            GL.Oes.GenVertexArrays(1, &arrays);
            return arrays;
        }

        public void BindVertexArray(int id)
        {
            GL.Oes.BindVertexArray(id);
        }

        public unsafe void DeleteVertexArray(int id)
        {
            GL.Oes.DeleteVertexArrays(1, &id);
        }
    }
}
