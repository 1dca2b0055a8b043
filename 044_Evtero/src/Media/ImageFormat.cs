/*
 * Image formats for encoding; Png, value 0, is the only one.
 */
namespace Evtero.Media
{
    public enum ImageFormat
    {
        Png
    }
}
