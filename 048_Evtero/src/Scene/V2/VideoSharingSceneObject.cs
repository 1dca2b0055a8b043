/*
 * Decodes one named video and feeds its frames to any number of VideoFrameSceneObject outputs, so
 * several objects can show the same video from one decoder. OnInitialize opens the stream from the
 * content manager, asks the media provider for a decoder and wraps it in a frame source. It then
 * pushes the source's description to the outputs already registered, and outputs added later get
 * it at once if the source exists. Each Update fetches frame Frame for every output, and
 * OnDeinitialize disposes the source.
 */
using System.Collections.Generic;
using System.IO;
using Evtero.Components;
using Evtero.Content;
using Evtero.Events;
using Evtero.Input;
using Evtero.Media;
using Evtero.Video;

namespace Evtero.Scene.V2
{
    public class VideoSharingSceneObject : SceneObject
    {
        public static new readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());

        public readonly IContentManager ContentManager;

        /// <summary>
        /// Outputs are not owned: this object sets their description and frame but does not
        /// initialize or dispose them.
        /// </summary>
        private readonly List<VideoFrameSceneObject> _outputs;

        private VideoDecoderFrameSource _videoFrameSource;

        /// <summary>
        ///     Name of the video in ContentManager.
        ///     If changed, probably surface needs to be reloaded
        /// </summary>
        public string VideoName;

        /// <summary>
        /// Frame index requested from the source for every output on each Update; it is not
        /// registered in the property map.
        /// </summary>
        public int Frame;

        public override PropertyMap GetPropertyMap()
        {
            return PropertyMap;
        }

        protected new static PropertyMap RegisterProperties(PropertyMap map)
        {
            map.Register<VideoSharingSceneObject, string>("VideoName",
                (o, v) => o.VideoName = v, o => o.VideoName, null);
            return SceneObject.RegisterProperties(map);
        }

        /// <summary>
        ///     Creates video sharing object
        /// </summary>
        /// <param name="game">Game</param>
        /// <param name="manager">Content manager</param>
        public VideoSharingSceneObject(Game game, IContentManager manager)
            : base(game)
        {
            _outputs = new List<VideoFrameSceneObject>(10);
            ContentManager = manager;
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            // With no name, no stream or no decoder, no frame source is created and Update does
            // nothing for the outputs.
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
                        for (var i = 0; i < _outputs.Count; ++i)
                        {
                            _outputs[i].VideoDescription = _videoFrameSource.Description;
                        }
                    }
                    else
                    {
                        // A stream that no decoder accepts is disposed here so it does not stay
                        // open.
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
                _videoFrameSource = null;
            }
            base.OnDeinitialize();
        }

        /// <summary>
        ///     Adds output scene object
        /// </summary>
        /// <param name="sceneObject">Added scene object</param>
        public void AddOutput(VideoFrameSceneObject sceneObject)
        {
            // Before initialization, OnInitialize applies the description instead. The list
            // accepts duplicates, and RemoveOutput removes only the first match.
            if (IsInitialized && _videoFrameSource != null)
            {
                sceneObject.VideoDescription = _videoFrameSource.Description;
            }

            _outputs.Add(sceneObject);
        }

        /// <summary>
        ///     Removes output scene object
        /// </summary>
        /// <param name="sceneObject">Removed scene object</param>
        public void RemoveOutput(VideoFrameSceneObject sceneObject)
        {
            _outputs.Remove(sceneObject);
        }

        public override void Update(GameTime time, Models.TransformModel transformModel,
            Models.ColorCorrectionModel colorModel, Models.AbstractModel[] customModels)
        {
            base.Update(time, transformModel, colorModel, customModels);

            if (_videoFrameSource != null)
            {
                for (var i = 0; i < _outputs.Count; ++i)
                {
                    // GetFrame is called once per output with the same index, using the game's
                    // render context.
                    _outputs[i].VideoFrame = _videoFrameSource
                        .GetFrame(Game.RenderContext.DeviceContext, Frame);
                }
            }
        }
    }
}
