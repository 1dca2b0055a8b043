namespace Evtero.Internal.OpenGL.Extensions
{
    /// <summary>
    /// An interface to support <b>GL_EXT_texture_storage</b>.
    /// </summary>
    public interface IGlR8Rg8InternalFormat
    {
        /// <summary>
        /// Translates pixel format into R8 and RG8 if necessary.
        /// </summary>
        /// <param name="pixelFormat">Format to use,  out internal format unchanged if not.</param>
        /// <param name="internalFormat">Internal GL format to set.</param>
        void GetInternalPixelFormat(int pixelFormat, ref int internalFormat);
    }
}
