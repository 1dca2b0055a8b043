/*
 * Video sprite that loads a video by name from the content manager and plays it through the
 * inherited frame-source logic. It keeps its own reference to the source it created, separate from
 * the base VideoFrameSource, so deinitialization disposes only that source.
 */
using System.IO;
using Evtero.Components;
using Evtero.Content;
using Evtero.Graphics;
using Evtero.Graphics.Effects;
using Evtero.Graphics.Primitives;
using Evtero.Media;
using Evtero.Models;
using Evtero.Video;

namespace Evtero.Scene.V2
{
    /// <summary>
    ///     Renderer of the frame
    /// </summary>
    public class VideoSpriteSceneObject : VideoFrameSourceSceneObject
    {
        public static new readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());

        /// <summary>
        /// The source this object created; the base property can be reassigned from outside, so
        /// this one is tracked separately.
        /// </summary>
        private VideoDecoderFrameSource _videoFrameSource;

        public readonly IContentManager ContentManager;

        /// <summary>
        ///     Name of the video in ContentManager.
        ///     If changed, probably surface needs to be reloaded
        /// </summary>
        public string VideoName;

        public override PropertyMap GetPropertyMap()
        {
            return PropertyMap;
        }

        protected new static PropertyMap RegisterProperties(PropertyMap map)
        {
            map.Register<VideoSpriteSceneObject, string>("VideoName",
                (o, v) => o.VideoName = v, o => o.VideoName, null);
            return VideoFrameSourceSceneObject.RegisterProperties(map);
        }

        /// <summary>
        ///     Creates video sprite object
        /// </summary>
        /// <param name="game">Game</param>
        public VideoSpriteSceneObject(Game game, IContentManager manager)
            : base(game)
        {
            ContentManager = manager;
        }

        protected override void OnInitialize()
        {
            // Base initialization runs first, then the new source is assigned through the base
            // property, which also sets the video description.
            base.OnInitialize();

            if (!string.IsNullOrEmpty(VideoName))
            {
                Stream stream = ContentManager.OpenStream(VideoName);
                if (stream != null)
                {
                    IVideoDecoder decoder = Game.MediaProviders
                        .GetProvider<IVideoDecoderProvider>().GetVideoDecoder(stream);
                    if (decoder != null)
                    {
                        _videoFrameSource = new VideoDecoderFrameSource(GraphicsDevice, decoder);
                        VideoFrameSource = _videoFrameSource;
                    }
                    else
                    {
                        // No decoder accepted the stream, so it is closed and no frame source is
                        // set.
                        stream.Dispose();
                    }
                }
            }
        }

        protected override void OnDeinitialize()
        {
            if (_videoFrameSource != null)
            {
                _videoFrameSource.Dispose();
                // The base property is cleared only if it still holds the disposed source; a
                // source assigned elsewhere is left in place.
                if (_videoFrameSource == VideoFrameSource) VideoFrameSource = null;
                _videoFrameSource = null;
            }
            base.OnDeinitialize();
        }
    }
}
