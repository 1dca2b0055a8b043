/*
 * Uses a decoded video frame as the mask texture. Initialization opens the named content as a
 * stream, asks the game's IVideoDecoderProvider for a decoder, and wraps that decoder in a
 * VideoDecoderFrameSource on the node's GraphicsDevice. Each Draw asks the frame source for the
 * frame numbered Frame and, if one is returned, assigns its texture to the MaskModel before the
 * base draws. Deinitialization disposes the frame source. VideoName and Frame are registered in
 * this class's PropertyMap, which chains to the MaskModelNode entries.
 */
using System.IO;
using System.Threading.Tasks;
using Evtero.Components;
using Evtero.Content;
using Evtero.Media;
using Evtero.Video;
using Str = System.String;
using Evtero.Graphics;

namespace Evtero.Scene.V3
{
    public class MaskVideoFrameNode : MaskModelNode
    {
        public static new readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());

        public readonly IContentManager ContentManager;
        /// <summary>
        /// Null until initialization obtains a decoder, and null again after deinitialization. Draw
        /// checks it before use.
        /// </summary>
        private VideoDecoderFrameSource _videoFrameSource;

        public string VideoName;
        public int Frame;

        public override PropertyMap GetPropertyMap()
        {
            return PropertyMap;
        }

        protected new static PropertyMap RegisterProperties(PropertyMap map)
        {
            map.Register<MaskVideoFrameNode, int>(
                nameof(Frame),
                (o, v) => o.Frame = v,
                o => o.Frame,
                0
            );
            map.Register<MaskVideoFrameNode, string>(
                nameof(VideoName),
                (o, v) => o.VideoName = v,
                o => o.VideoName,
                (Str)null
            );
            return MaskModelNode.RegisterProperties(map);
        }

        public MaskVideoFrameNode(Game game, IContentManager manager, int capacity = 0) 
            : base(game, capacity) 
        {
            ContentManager = manager;
        }

        /// <summary>
        /// Read-only access to the frame source. It is null before initialization and whenever no
        /// decoder could be created.
        /// </summary>
        public VideoDecoderFrameSource VideoFrameSource
        {
            get
            {
                return _videoFrameSource;
            }
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            if (!Str.IsNullOrEmpty(VideoName))
            {
                // A null stream skips the decoder step entirely.
                Stream dataStream = ContentManager.OpenStream(VideoName);
                if (dataStream != null)
                {
                    // The stream stays open when a decoder is returned, because it is passed to
                    // the decoder.
                    IVideoDecoder videoDecoder = Game.MediaProviders.GetProvider<IVideoDecoderProvider>().GetVideoDecoder(dataStream);
                    if (videoDecoder != null)
                    {
                        _videoFrameSource = new VideoDecoderFrameSource(GraphicsDevice, videoDecoder);
                    }
                    else
                    {
                        // Disposed only in the failure branch, when no decoder was obtained for
                        // the stream.
                        dataStream.Dispose();
                    }
                }
            }
        }

        protected override async Task OnInitializeAsync()
        {
            if (!Str.IsNullOrEmpty(VideoName))
            {
                // The async path opens the stream before awaiting base initialization; the decoder
                // lookup itself is synchronous.
                Stream dataStream = await ContentManager.OpenStreamAsync(VideoName);
                if (dataStream != null)
                {
                    IVideoDecoder videoDecoder = Game.MediaProviders.GetProvider<IVideoDecoderProvider>().GetVideoDecoder(dataStream);
                    if (videoDecoder != null)
                    {
                        _videoFrameSource = new VideoDecoderFrameSource(GraphicsDevice, videoDecoder);
                    }
                    else
                    {
                        dataStream.Dispose();
                    }
                }
            }
            await base.OnInitializeAsync();
        }

        protected override void OnDeinitialize()
        {
            base.OnDeinitialize();
            if (_videoFrameSource != null)
            {
                // Disposed here, and the field is cleared, so it is null after
                // deinitialization.
                _videoFrameSource.Dispose();
                _videoFrameSource = null;
            }
        }

        public override void Draw(RenderContext renderContext)
        {
            if (_videoFrameSource != null)
            {
                // Uses the render context's device context. A null frame leaves the previous
                // MaskTexture in place, so the last frame obtained stays visible.
                VideoFrame videoFrame = _videoFrameSource.GetFrame(renderContext.DeviceContext, Frame);
                if (videoFrame != null)
                {
                    MaskModel.MaskTexture = videoFrame.FrameTexture;
                }
            }
            base.Draw(renderContext);
        }
    }
}
