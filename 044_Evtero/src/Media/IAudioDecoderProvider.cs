/*
 * Returns an IAudioDecoder for a given Stream.
 */
using System.IO;

namespace Evtero.Media
{
    public interface IAudioDecoderProvider
    {
        Audio.IAudioDecoder GetAudioDecoder(Stream stream);
    }
}
