using Evtero.Graphics;
using Evtero.Graphics.VertexLayout;

namespace Evtero.Internal.OpenGL
{
    /// <summary>
    /// A factory for producing an OpenGL input layout.
    /// </summary>
    public interface IOpenGlInputLayoutFactory
    {
        /// <summary>
        /// Creates an OpenGL input layout.
        /// </summary>
        /// <param name="description">The description of the graphics input layout.</param>
        /// <param name="program">The program to associate with the layout.</param>
        /// <returns>An instance of an input layout.</returns>
        OpenGlAbstractInputLayout CreateInputLayout(LayoutDescription description, AbstractProgram program);
        /// <summary>
        /// Creates an OpenGL vertex attribute array.
        /// </summary>
        /// <returns>An OpenGL vertex attribute array.</returns>
        OpenGlVertexAttributeArray CreateVertexAttributeArray();
    }
}
