/*
 * Creates, binds and deletes one vertex array object at a time through the ES 3.0 calls, passing
 * the address of a single local id.
 */
namespace Evtero.Internal.OpenGL.Extensions
{

internal class GlEsVertexArrayObject : IGlVertexArrayObject
    {
        public unsafe int GenVertexArray()
        {
            int id;
            OpenTK.Graphics.ES30.GL.GenVertexArrays(1, &id);
            return id;
        }

        public void BindVertexArray(int id)
        {
            OpenTK.Graphics.ES30.GL.BindVertexArray(id);
        }

        public unsafe void DeleteVertexArray(int id)
        {
            OpenTK.Graphics.ES30.GL.DeleteVertexArrays(1, &id);
        }
    }
}
