/*
 * Random-access frame source over a frame-index decoder. It keeps the last raw frame, so repeated
 * requests for the same index skip decoding, and the base class then skips re-upload by frame
 * number. It holds a decoder reference until dispose.
 */
using Evtero.Graphics;
using Evtero.Utils;
using System;

namespace Evtero.Video {
    public class VideoDecoderFrameSource : VideoFrameSource {
        private readonly IVideoDecoder _decoder;
        
        private VideoFrameRaw _lastRawFrame;

        public VideoDecoderFrameSource(IGraphicsDevice device, IVideoDecoder decoder)
            : base(device) {
            if (decoder == null) {
                throw new ArgumentNullException(nameof(decoder));
            }
            _decoder = decoder;
            _decoder.AddReference();
        }

        public VideoDescription Description {
            get { return _decoder.Description; }
        }

        public VideoFrame GetFrame(IDeviceContext deviceContext, int frame) {
            VideoDescription descr = _decoder.Description;
            // An out-of-range index returns null here, while the decoder itself would throw for
            // it.
            if (frame >= 0 && frame < descr.TotalFrames) {
                // Example: asking for frame 3 twice decodes once and reuses the cached raw frame.
                if (_lastRawFrame == null || _lastRawFrame.FrameNumber != frame) {
                    _lastRawFrame = _decoder.DecodeFrame(frame);
                }

                return GetFrame(deviceContext, descr, _lastRawFrame);
            }

            return null;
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
