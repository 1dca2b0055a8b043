using Evtero.Graphics;
using Evtero.Internal.OpenGL.Extensions;

namespace Evtero.Internal.OpenGL
{
    /// <summary>
    /// Provides information about device specific functions and features that can be utilized.
    /// </summary>
    public struct GraphicsDeviceSpecific
    {
        /// <summary>
        /// Basic information about the graphics device.
        /// </summary>
        public GraphicsDeviceInfo Info;
        /// <summary>
        /// Provides drawing with instances. (Usually added via extensions.)
        /// </summary>
        public IGlInstancedArrays InstancedArrays;
        /// <summary>
        /// Provides mapping a section of a buffer to an addressable memory range.
        /// </summary>
        public IGlMapBufferRange MapBufferRange;
        /// <summary>
        /// Provides special handling of blend equations.
        /// </summary>
        public IGlBlendEquation BlendEquation;
        /// <summary>
        /// Provides creation of input layouts and vertex attribute arrays.
        /// </summary>
        public IOpenGlInputLayoutFactory InputLayoutFactory;
        /// <summary>
        /// Provides getting and setting labels on objects.
        /// </summary>
        public IGlDebugLabel DebugLabel;
        /// <summary>
        /// Provides GL_R8_EXT and GL_RG8_EXT internal parameters for texture operations.
        /// </summary>
        public IGlR8Rg8InternalFormat R8Rg8InternalFormat;
        /// <summary>
        /// Provides the BGRA internal format for texture operations.
        /// </summary>
        public IGlBgraInternalFormat BgraInternalFormat;
    }
}
