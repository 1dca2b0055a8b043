namespace Evtero.Internal.OpenGL
{
    /// <summary>
    /// A receptable for source code of a shader program.
    /// </summary>
    public struct ShaderSources
    {
        /// <summary>
        /// The source code of the vertex shader.
        /// </summary>
        public string VertexShaderSource;
        /// <summary>
        /// The source code of the fragment shader.
        /// </summary>
        public string FragmentShaderSource;
    }
}
