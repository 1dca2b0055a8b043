namespace Evtero.Internal.OpenGL
{
    /// <summary>
    /// A factory for producing OpenGL vertex attributes.
    /// </summary>
    public interface IOpenGlVertexAttributeFactory
    {
        /// <summary>
        /// Creates an OpenGL vertex attribute.
        /// </summary>
        /// <param name="location">The vertex attribute location.</param>
        /// <returns>OpenGL vertex attribute.</returns>
        OpenGlAbstractVertexAttribute CreateVertexAttribute(int location);
    }
}
