/*
 * Picks an audio decoder by probing the stream's header against Ogg Vorbis, then MP3, then WAV,
 * and returns the first match or null. The stream must be seekable: it is rewound before each
 * probe, since probing reads ahead, and again before the decoder is built so decoding starts at
 * byte zero.
 */
using Evtero.Audio;
using Evtero.Audio.Mp3;
using Evtero.Audio.Ogg;
using Evtero.Audio.Wav;
using System.IO;

namespace Evtero.Media {
    public class DefaultAudioDecoderProvider : IAudioDecoderProvider {
        /// <summary>
        /// Passed to the Ogg and MP3 decoders only; the WAV decoder takes no buffer size.
        /// </summary>
        private readonly int _ioBufferSize;
        public DefaultAudioDecoderProvider(int ioBufferSize) {
            this._ioBufferSize = ioBufferSize;
        }

        public IAudioDecoder GetAudioDecoder(Stream stream) {
            stream.Seek(0, SeekOrigin.Begin);
            if (OggVorbisDecoder.IsCompatible(stream)) {
                stream.Seek(0, SeekOrigin.Begin);
                return OggVorbisDecoder.CreateOggVorbisDecoder(stream, this._ioBufferSize);
            }

            stream.Seek(0, SeekOrigin.Begin);
            if (Mp3Mpg123Decoder.IsCompatible(stream)) {
                stream.Seek(0, SeekOrigin.Begin);
                return Mp3Mpg123Decoder.CreateMp3Mpg123Decoder(stream, this._ioBufferSize);
            }

            stream.Seek(0, SeekOrigin.Begin);
            if (WavAudioDecoder.IsCompatible(stream)) {
                stream.Seek(0, SeekOrigin.Begin);
                return new WavAudioDecoder(stream);
            }
            stream.Seek(0, SeekOrigin.Begin);

            return null;
        }
    }
}
