namespace Evtero.Internal.OpenGL.Extensions
{
    /// <summary>
    /// An interface to support <b>GL_EXT_texture_format_BGRA8888</b>.
    /// </summary>
    public interface IGlBgraInternalFormat
    {
        /// <summary>
        /// Translates pixel format into BGRA if necessary.
        /// </summary>
        /// <param name="pixelFormat">Format to use, out internalFormat unchanged if not BGRA.</param>
        /// <param name="internalFormat">Internal GL format to set.</param>
        void GetInternalPixelFormat(int pixelFormat, ref int internalFormat);
    }
}
