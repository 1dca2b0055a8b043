/*
 * Video frame object that pulls frame number Frame from an assigned VideoDecoderFrameSource on
 * each draw and when the graphics device becomes ready. Assigning a source clears the shown frame
 * and copies the source's description to the base, which sets up the effect and the source
 * rectangle.
 */
using Evtero.Components;
using Evtero.Graphics;
using Evtero.Video;

namespace Evtero.Scene.V2
{
    public class VideoFrameSourceSceneObject : VideoFrameSceneObject
    {
        public static new readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());

        private VideoDecoderFrameSource _videoFrameSource;

        public int Frame;

        public override PropertyMap GetPropertyMap()
        {
            return PropertyMap;
        }

        protected new static PropertyMap RegisterProperties(PropertyMap map)
        {
            // Frame is read on every draw, so changing it selects a different frame on the next
            // draw.
            map.Register<VideoFrameSourceSceneObject, int>("Frame",
                (o, v) => o.Frame = v, o => o.Frame, 0);
            // Chains to TextureRendererSceneObject's registrations.
            return TextureRendererSceneObject.RegisterProperties(map);
        }

        public VideoFrameSourceSceneObject(Game game) : base(game)
        {
            // Subscribed for the object's lifetime and removed in Dispose.
            GraphicsDevice.DeviceReady += GraphicsDevice_ContextReady;
        }

        private void GraphicsDevice_ContextReady()
        {
            // Refreshes only inside the update/render loop and only when a source exists; the
            // source is told the context is ready before a frame is fetched on the immediate
            // context.
            if (InUpdateRenderLoop)
            {
                if (_videoFrameSource != null)
                {
                    _videoFrameSource.ContextReady();
                    VideoFrame = _videoFrameSource.GetFrame(GraphicsDevice.ImmediateContext, Frame);
                }
            }
        }

        /// <summary>
        ///     Source containing video frames (management of the resource)
        /// </summary>
        public VideoDecoderFrameSource VideoFrameSource
        {
            get { return _videoFrameSource; }
            set
            {
                if (_videoFrameSource != value)
                {
                    // Clearing VideoFrame keeps the old source's frame from being drawn with the
                    // new one; a null source leaves VideoDescription unchanged.
                    VideoFrame = null;
                    _videoFrameSource = value;
                    if (_videoFrameSource != null)
                    {
                        VideoDescription = _videoFrameSource.Description;
                    }
                }
            }
        }

        protected override void DrawSelf(RenderContext renderContext)
        {
            if (_videoFrameSource != null)
            {
                VideoFrame = _videoFrameSource.GetFrame(renderContext.DeviceContext, Frame);
            }

            base.DrawSelf(renderContext);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                GraphicsDevice.DeviceReady -= GraphicsDevice_ContextReady;
            }

            base.Dispose(disposing);
        }
    }
}
