/*
 * Texture address modes; the default value 0 is Wrap.
 */
namespace Evtero.Graphics.States
{
    public enum TextureAddressMode
    {
        Wrap,

        Clamp,

        Mirror
    }
}
