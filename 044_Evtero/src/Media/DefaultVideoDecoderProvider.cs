/*
 * Creates Bink decoders for streams that pass the Bink header probe and returns null for anything
 * else. The stream is rewound for the probe and again before decoding. Every audio-synced decoder
 * from one provider shares the single decoder thread built in the constructor, while plain
 * decoders don't use it.
 */
using System;
using System.IO;
using Evtero.Audio;
using Evtero.Video;
using Evtero.Video.Bink;

namespace Evtero.Media {
    public class DefaultVideoDecoderProvider : IVideoDecoderProvider {
        private readonly BinkVideoDecoderThread _binkVideoDecoderThread;
        /// <summary>
        /// Buffer size handed to every Bink decoder; DefaultMediaProviders passes 5120.
        /// </summary>
        private readonly int _binkBufferSize;

        public DefaultVideoDecoderProvider(int binkBufferSize) {
            this._binkVideoDecoderThread = new BinkVideoDecoderThread(0, IntPtr.Zero);
            this._binkBufferSize = binkBufferSize;
        }

        public virtual IVideoDecoder GetVideoDecoder(Stream stream) {
            if (this.IsBinkCompatible(stream)) {
                stream.Seek(0, SeekOrigin.Begin);
                return BinkVideoDecoder.CreateVideoDecoder(stream, this._binkBufferSize);
            }

            return null;
        }

        public virtual IAudioSyncedVideoDecoder GetAudioSyncedVideoDecoder(Stream stream, SubmixVoice voice) {
            if (this.IsBinkCompatible(stream)) {
                stream.Seek(0, SeekOrigin.Begin);
                return BinkAudioSyncedVideoDecoder.CreateAudioSyncedVideoDecoder(stream, this._binkBufferSize, this._binkVideoDecoderThread, voice);
            }

            return null;
        }

        private bool IsBinkCompatible(Stream stream) {
            stream.Seek(0, SeekOrigin.Begin);
            return BinkVideoDecoderBase.IsCompatible(stream);
        }
    }
}
