namespace Evtero.Internal.OpenGL.Extensions
{
    /// <summary>
    /// An interface to support <b>GL_OES_vertex_array_object</b>.
    /// </summary>
    public interface IGlVertexArrayObject
    {
        /// <summary>
        /// Generate a single vertex array object to track state changes.
        /// </summary>
        /// <returns>GL vertex array object ID.</returns>
        int GenVertexArray();
        /// <summary>
        /// Bind a vertex array object to begin recording state changes.
        /// </summary>
        /// <param name="id">GL vertex array object ID.</param>
        void BindVertexArray(int id);
        /// <summary>
        /// Delete a vertex array object.
        /// </summary>
        /// <param name="id">GL vertex array object ID.</param>
        void DeleteVertexArray(int id);
    }
}
