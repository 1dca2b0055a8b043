/*
 * Loads a TrueType resource through FreeType when the stream's header passes its probe, rewinding
 * before the probe and again before loading; otherwise it returns null.
 */
using Evtero.Images;
using Evtero.Platform;
using Evtero.TtfFont;
using System.IO;

namespace Evtero.Media {
    public class DefaultTtfProvider : ITtfProvider {
        public virtual TtfResource GetTtfResource(Stream stream) {
            stream.Seek(0, SeekOrigin.Begin);
            if (FreeTypeResource.IsCompatible(stream)) {
                stream.Seek(0, SeekOrigin.Begin);
                return FreeTypeResource.FromStream(stream);
            }

            return null;
        }
    }
}
