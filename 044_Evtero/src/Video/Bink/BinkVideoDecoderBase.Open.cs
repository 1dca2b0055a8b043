using System;

namespace Evtero.Video.Bink {
    public partial class BinkVideoDecoderBase {
        /// <summary>
        /// Takes an opened handle: the description from the movie's header (size, frames, frame rate,
        /// plane sizes, alpha) and one raw YUV frame a frame buffer set the decoder fills in turn.
        /// </summary>
        protected unsafe BinkVideoDecoderBase(IntPtr binkHandle) {
            BinkHandle = binkHandle;
            var bink = (BINK*)binkHandle;
            _frameBuffers = (BINKFRAMEBUFFERS*)bink->FrameBuffers;

            bool alpha = _frameBuffers->Frame1.APlane.Allocate != 0;
            VideoDescription = new VideoDescriptionYuv {
                FrameFormat = VideoFrameFormat.Yuv,
                FrameWidth = bink->Width,
                FrameHeight = bink->Height,
                TotalFrames = bink->Frames,
                FrameRate = bink->FrameRateDiv != 0 ? (float)bink->FrameRate / bink->FrameRateDiv : 0f,
                Alpha = alpha,
                PremultAlpha = false,
                FrameBufferSize = new Size((int)_frameBuffers->YABufferWidth, (int)_frameBuffers->YABufferHeight),
                UBufferSize = new Size((int)_frameBuffers->cRcBBufferWidth, (int)_frameBuffers->cRcBBufferHeight),
                VBufferSize = new Size((int)_frameBuffers->cRcBBufferWidth, (int)_frameBuffers->cRcBBufferHeight),
                ABufferSize = alpha ? new Size((int)_frameBuffers->YABufferWidth, (int)_frameBuffers->YABufferHeight) : Size.Empty,
                // The planes are wider and taller than the picture: only this share of them is shown.
                UvTexCoordScale = new Vector2D(
                    _frameBuffers->YABufferWidth != 0 ? (float)bink->Width / _frameBuffers->YABufferWidth : 1f,
                    _frameBuffers->YABufferHeight != 0 ? (float)bink->Height / _frameBuffers->YABufferHeight : 1f),
            };

            int sets = Math.Max(1, Math.Min(_frameBuffers->TotalFrames, 3));
            _frames = new VideoFrameYuvRaw[sets];
            for (int i = 0; i < sets; i++) {
                _frames[i] = new VideoFrameYuvRaw();
            }
            SetFrameData(&_frameBuffers->Frame1, _frames[0]);
            if (sets > 1) SetFrameData(&_frameBuffers->Frame2, _frames[1]);
            if (sets > 2) SetFrameData(&_frameBuffers->Frame3, _frames[2]);
        }
    }
}
