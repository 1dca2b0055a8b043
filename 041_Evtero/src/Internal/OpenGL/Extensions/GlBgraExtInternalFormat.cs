/*
 * Replaces the requested internal format only when the pixel format equals one fixed value; any
 * other value leaves it unchanged.
 */
namespace Evtero.Internal.OpenGL.Extensions
{
    public class GlBgraExtInternalFormat : IGlBgraInternalFormat
    {
        public void GetInternalPixelFormat(int pixelFormat, ref int internalFormat)
        {
            if (pixelFormat == 0x80E1)
            {
                internalFormat = 0x1908;
            }
        }
    }
}
