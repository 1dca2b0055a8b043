/*
 * Produces time-driven frames from an audio-synced decoder and hands each raw frame to the base
 * class for texture upload. Volume, pause and description calls go straight to the decoder. The
 * source adds a reference to the decoder when built and releases it on dispose, before the base
 * class frees its textures.
 */
using Evtero.Graphics;
using Evtero.Utils;
using System;

namespace Evtero.Video {
    public class AudioSyncedVideoDecoderFrameSource : VideoFrameSource {
        private readonly IAudioSyncedVideoDecoder _decoder;

        public AudioSyncedVideoDecoderFrameSource(IGraphicsDevice device, IAudioSyncedVideoDecoder decoder) :
            base(device)
        {
            if (decoder == null) {
                throw new ArgumentNullException(nameof(decoder));
            }

            _decoder = decoder;
            _decoder.AddReference();
        }

        public void SetVolume(float volume) {
            _decoder.SetVolume(volume);
        }

        public void SetPause(bool value) {
            _decoder.SetPause(value);
        }

        public VideoDescription Description {
            get { return _decoder.Description; }
        }

        /// <summary>
        /// Each call asks the decoder for whatever frame is current now; a null raw frame makes the
        /// base return null.
        /// </summary>
        public VideoFrame GetFrame(IDeviceContext deviceContext) {
            VideoDescription descr = _decoder.Description;
            VideoFrameRaw frame = _decoder.DecodeFrame();
            return GetFrame(deviceContext, descr, frame);
        }

        protected override void Dispose(bool disposing) {
            if (disposing) {
                if (_decoder != null) {
                    _decoder.Release();
                }
            }

            base.Dispose(disposing);
        }
    }
}
