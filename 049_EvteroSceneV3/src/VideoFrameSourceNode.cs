/*
 * Draws one chosen frame of a decoded video through the inherited texture renderer. Assigning
 * VideoFrameSource copies its Description into VideoDescription, which in turn sets the frame
 * format and a source rectangle covering the whole frame. On each Draw the node asks the frame
 * source for the frame at index Frame, hands it to its own texture source component, then lets the
 * base class render it.
 */
using Evtero.Utils;
using Evtero.Content;
using Evtero.Graphics;
using Evtero.Scene;
using Evtero.Models;
using Evtero.Components;
using Evtero.Video;
using Evtero.Media;

namespace Evtero.Scene.V3
{
    public class VideoFrameSourceNode : VideoFrameNode
    {
        public new static readonly PropertyMap PropertyMap = VideoFrameSourceNode.RegisterProperties(new PropertyMap());
        new public static readonly ComponentMap ComponentMap = VideoFrameSourceNode.RegisterComponents(new ComponentMap());

        private readonly VideoFrameTextureSource _frameTextureSource;
        private VideoDecoderFrameSource _videoFrameSource;
        private VideoDescription _videoDescription;

        public int Frame;

        public override PropertyMap GetPropertyMap() { return PropertyMap; }

        protected static new PropertyMap RegisterProperties(PropertyMap map)
        {
            // Frame defaults to 0; registration then passes the map on to TextureRendererNode's
            // registration, so the base properties come after this one.
            map.Register<VideoFrameSourceNode, int>("Frame",
                (o, v) => o.Frame = v,
                o => o.Frame,
                0);
            return TextureRendererNode.RegisterProperties(map);
        }

        public override ComponentMap GetComponentMap() { return ComponentMap; }

        protected static new ComponentMap RegisterComponents(ComponentMap map)
        {
            // Exposes the private texture source as this node's ITextureSource component, so
            // consumers see whatever frame Draw last set on it.
            map.Register<VideoFrameSourceNode, ITextureSource>(o => o._frameTextureSource);
            return AbstractNode.RegisterComponents(map);
        }

        public VideoFrameSourceNode(Game game) : base(game)
        {
            _frameTextureSource = new VideoFrameTextureSource();
        }

        public VideoDescription VideoDescription
        {
            get { return _videoDescription; }
            set
            {
                // Assigning the same description again does nothing, and assigning null keeps the
                // previous FrameFormat and SourceFrame in place.
                if (_videoDescription != value)
                {
                    _videoDescription = value;
                    if (_videoDescription != null)
                    {
                        FrameFormat = _videoDescription.FrameFormat;
                        TextureRenderer.SourceFrame = new Rectangle(0, 0, (int)_videoDescription.FrameWidth, (int)_videoDescription.FrameHeight);
                    }
                }
            }
        }

        public VideoDecoderFrameSource VideoFrameSource
        {
            get { return _videoFrameSource; }
            set
            {
                if (_videoFrameSource != value)
                {
                    _videoFrameSource = value;
                    if (_videoFrameSource != null)
                    {
                        VideoDescription = _videoFrameSource.Description;
                    }
                }
            }
        }

        public override void Draw(RenderContext renderContext)
        {
            // With no frame source, VideoFrame becomes null and that null is also passed to the
            // texture source.
            VideoFrame = _videoFrameSource == null ? null : _videoFrameSource.GetFrame(renderContext.DeviceContext, Frame);
            _frameTextureSource.SetFrame(VideoFrame);
            base.Draw(renderContext);
        }
    }
}
