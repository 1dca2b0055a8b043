/*
 * Returns a TtfFont.TtfResource for a Stream.
 */
using System.IO;

namespace Evtero.Media
{
    public interface ITtfProvider
    {
        TtfFont.TtfResource GetTtfResource(Stream stream);
    }
}
