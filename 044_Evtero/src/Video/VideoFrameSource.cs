/*
 * Turns raw decoded frames into GPU textures. On the first frame it lazily builds a rotating
 * texture manager from the description. Each new frame takes the next texture set and uploads the
 * Y, U, V and optional alpha planes into it. Converted frames are cached by frame number. A single
 * VideoFrameYuv instance is reused and overwritten by every conversion, so callers must not keep a
 * returned frame across calls. Device context loss clears the cache, so the next call re-uploads.
 */
using Evtero.Graphics;
using System;

namespace Evtero.Video {
    public class VideoFrameSource : GraphicsObject {
        /// <summary>
        /// The manager reads this value when it is created, so later changes affect only sources
        /// that have not built their manager yet.
        /// </summary>
        public static int DefaultVideoBufferLevel = 2;

        private readonly VideoFrameYuv _videoFrameYuv;

        private VideoFrame _lastVideoFrame;
        private BufferedTexturesManager _textureManager;

        protected VideoFrameSource(IGraphicsDevice device)
            : base(device) {
            _videoFrameYuv = new VideoFrameYuv();
        }

        public VideoFrame GetFrame(IDeviceContext deviceContext, VideoDescription description, VideoFrameRaw frame) {
            VideoFrame result = null;
            // A null description or raw frame returns null without creating anything.
            if (description != null && frame != null) {
                // The manager is built only once from the first description, so later descriptions
                // with other sizes do not resize it.
                if (_textureManager == null) {
                    _textureManager = CreateTextureManager(description);
                }

                // Example: two calls with raw frame 7 upload once; the second returns the cached
                // frame.
                if (_lastVideoFrame == null || _lastVideoFrame.FrameNumber != frame.FrameNumber) {
                    _lastVideoFrame = Convert2VideoFrame(deviceContext, frame, description);
                }
                result = _lastVideoFrame;
            }

            return result;
        }

        private VideoFrame Convert2VideoFrame(IDeviceContext deviceContext, VideoFrameRaw rawFrame, VideoDescription descr) {
            VideoFrame result;

            var yuvRawFrame = rawFrame as VideoFrameYuvRaw;
            if (yuvRawFrame != null) {
                // The description is cast to the YUV subclass, so a YUV raw frame paired with a
                // plain description throws InvalidCastException.
                result = Convert2YuvFrame(deviceContext, yuvRawFrame, ref ((VideoDescriptionYuv) descr).UvTexCoordScale);
            } else {
                // Only YUV raw frames are supported so far.
                throw new NotSupportedException();
            }

            return result;
        }

        private VideoFrameYuv Convert2YuvFrame(IDeviceContext deviceContext, VideoFrameYuvRaw rawYuvFrame, ref Vector2D uvScale) {
            _videoFrameYuv.FrameNumber = rawYuvFrame.FrameNumber;

            // Получаем новый куфер, в который распаковываем плоскость яркости Y. 
            var newBuffers = _textureManager.NextTextureSet();
            // Plane 0 takes the Y data from FrameBuffer, and planes 1 and 2 take U and V. This
            // order matches the sizes given to the manager.
            deviceContext.SetData(newBuffers[0], rawYuvFrame.FrameBuffer, 0);
            // То же и для плоскости U
            deviceContext.SetData(newBuffers[1], rawYuvFrame.UBuffer, 0);
            // То же и для плоскости V
            deviceContext.SetData(newBuffers[2], rawYuvFrame.VBuffer, 0);

            _videoFrameYuv.FrameTexture = newBuffers[0];
            _videoFrameYuv.UTexture = newBuffers[1];
            _videoFrameYuv.VTexture = newBuffers[2];

            // A fourth texture exists only when the manager was created with an alpha buffer size.
            if (newBuffers.Length == 4) {
                deviceContext.SetData(newBuffers[3], rawYuvFrame.ABuffer, 0);
                _videoFrameYuv.ATexture = newBuffers[3];
            } else {
                _videoFrameYuv.ATexture = null;
            }

            _videoFrameYuv.UvCoordinateScale = uvScale;

            return _videoFrameYuv;
        }

        private BufferedTexturesManager CreateTextureManager(VideoDescription descr) {
            BufferedTexturesManager result = null;

            // Non-YUV descriptions leave the manager null.
            var yuvDescr = descr as VideoDescriptionYuv;
            if (yuvDescr != null) {

                // Alpha streams pass a fourth plane size, so each texture set holds four luminance
                // textures instead of three.
                if (yuvDescr.Alpha) {
                    result = new BufferedTexturesManager(GraphicsDevice, DefaultVideoBufferLevel, SurfaceFormat.Luminance, yuvDescr.PremultAlpha,
                        yuvDescr.FrameBufferSize, yuvDescr.UBufferSize, yuvDescr.VBufferSize, yuvDescr.ABufferSize);
                } else {
                    result = new BufferedTexturesManager(GraphicsDevice, DefaultVideoBufferLevel, SurfaceFormat.Luminance, yuvDescr.PremultAlpha,
                        yuvDescr.FrameBufferSize, yuvDescr.UBufferSize, yuvDescr.VBufferSize);
                }
            }

            return result;
        }

        /// <summary>
        /// After context loss, dropping the cached frame forces the next call to upload into the
        /// restored textures.
        /// </summary>
        protected override void OnContextLost() {
            _lastVideoFrame = null;
        }

        protected override void OnContextReady() {
            _textureManager?.ContextReady();
        }

        /// <summary>
        /// The texture manager is owned here and is disposed only on an explicit dispose.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing) {
                if (_textureManager != null) {
                    _textureManager.Dispose();
                    _textureManager = null;
                }
            }
            
            base.Dispose(disposing);
        }
    }
}
