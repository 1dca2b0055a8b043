namespace Evtero.Internal.OpenGL.Extensions
{
    /// <summary>
    /// An interface to support <b>GL_ANGLE_instanced_arrays</b>.
    /// </summary>
    public interface IGlInstancedArrays
    {
        /// <summary>
        /// Version of DrawElements that validates against having used instanced draws.
        /// </summary>
        /// <param name="primitiveType">Primitive type to use.</param>
        /// <param name="count">Vertex count to use.</param>
        /// <param name="type">Index type to use.</param>
        /// <param name="indices">Indices to use.</param>
        /// <param name="primcount">Instances to draw and utilize.</param>
        void DrawElementsInstanced(
            int primitiveType,
            int count,
            int type,
            System.IntPtr indices,
            int primcount);
        /// <summary>
        /// Advance where attributes are drawn every instance draw.
        /// </summary>
        /// <param name="location">Vertex attribute location.</param>
        /// <param name="step">Step size per vertex index.</param>
        void VertexAttribDivisor(
            int location,
            int step);
    }
}
