/*
 * Returns no decoder for any stream and ignores the voice, so video decoding is unavailable on
 * this platform.
 */
using Evtero.Audio;
using Evtero.Video;
using System.IO;

namespace Evtero.Media.NullMedia {
    internal class NullVideoDecoderProvider : IVideoDecoderProvider {
        public IVideoDecoder GetVideoDecoder(Stream stream) => null;
        public IAudioSyncedVideoDecoder GetAudioSyncedVideoDecoder(Stream stream, SubmixVoice voice) => null;
    }
}
