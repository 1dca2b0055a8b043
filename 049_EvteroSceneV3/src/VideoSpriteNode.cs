/*
 * Loads a video by content name and shows it through the VideoFrameSourceNode machinery. On
 * initialization it opens VideoName's stream from the content manager, asks the game's decoder
 * provider for a decoder, wraps that in a VideoDecoderFrameSource kept in its own field, and
 * assigns it as the base's VideoFrameSource. Deinitialization disposes that source and clears the
 * base property only if it still points at it.
 */
using System;
using System.IO;
using Evtero.Content;
using Evtero.Models;
using Evtero.Graphics;
using Evtero.Scene;
using Evtero.Components;
using Evtero.Video;
using Evtero.Media;
using Evtero.Audio;
using Evtero.Threading;

namespace Evtero.Scene.V3
{
    public class VideoSpriteNode : VideoFrameSourceNode
    {
        new public static readonly PropertyMap PropertyMap = VideoSpriteNode.RegisterProperties(new PropertyMap());

        public readonly IContentManager ContentManager;

        private VideoDecoderFrameSource _videoFrameSource;

        public string VideoName;

        public override PropertyMap GetPropertyMap() { return PropertyMap; }

        protected static new PropertyMap RegisterProperties(PropertyMap map)
        {
            // VideoName defaults to null, which makes both initialization paths skip loading.
            map.Register<VideoSpriteNode, string>("VideoName",
                (o, v) => o.VideoName = v,
                o => o.VideoName,
                null);
            return VideoFrameSourceNode.RegisterProperties(map);
        }

        public VideoSpriteNode(Game game, IContentManager manager) : base(game)
        {
            ContentManager = manager;
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            // A null or empty name, a null stream or a null decoder all leave no frame source, so
            // Draw then renders with a null frame.
            if (!String.IsNullOrEmpty(VideoName))
            {
                Stream stream = ContentManager.OpenStream(VideoName);

                if (stream != null)
                {
                    IVideoDecoder decoder = Game.MediaProviders.GetProvider<IVideoDecoderProvider>().GetVideoDecoder(stream);

                    // When no decoder is returned, the opened stream is disposed on the spot.
                    if (decoder != null)
                    {
                        _videoFrameSource = new VideoDecoderFrameSource(GraphicsDevice, decoder);
                        VideoFrameSource = _videoFrameSource;
                    }
                    else stream.Dispose();
                }
            }

        }

        /// <summary>
        /// Loading happens before awaiting the base initialization, the reverse of OnInitialize,
        /// which runs the base first.
        /// </summary>
        protected override async System.Threading.Tasks.Task OnInitializeAsync()
        {
            if (!String.IsNullOrEmpty(VideoName))
            {
                Stream stream = await ContentManager.OpenStreamAsync(VideoName);

                if (stream != null)
                {
                    IVideoDecoder decoder = Game.MediaProviders.GetProvider<IVideoDecoderProvider>().GetVideoDecoder(stream);

                    if (decoder != null)
                    {
                        _videoFrameSource = new VideoDecoderFrameSource(GraphicsDevice, decoder);
                        VideoFrameSource = _videoFrameSource;
                    }
                    else stream.Dispose();
                }
            }

            await base.OnInitializeAsync();
        }

        protected override void OnDeinitialize()
        {
            base.OnDeinitialize();
            if (_videoFrameSource != null)
            {
                _videoFrameSource.Dispose();
                // The base property is cleared only while it still refers to this node's source,
                // so a source assigned from outside stays in place.
                if (_videoFrameSource == VideoFrameSource) VideoFrameSource = null;
                _videoFrameSource = null;
            }
        }
    }
}
