/*
 * Plays a stream as audio-synced video, routing its sound through a submix voice chosen by
 * VoiceCategory. Init builds an AudioSyncedVideoDecoderFrameSource from the stream in Stream,
 * applies the stored volume and pause state and takes the decoder's description, which sets the
 * frame format and source rectangle. Draw pulls the current frame unless paused and raises
 * LastFrameReached after drawing when that frame is the last one. Volume and Paused may be set
 * before Init; their values are kept in fields and applied when the source is created.
 */
using System;
using Evtero.Audio;
using Evtero.Graphics;
using Evtero.Scene;
using Evtero.Video;
using Evtero.Utils;
using Evtero.Media;
using System.IO;
using Evtero.Threading;

namespace Evtero.Scene.V3
{
    public class VideoStreamingNode : VideoFrameNode
    {
        public readonly Reference<Stream> Stream;

        VoiceCategory _voiceCategory;
        SubmixVoice _submixVoice;

        AudioSyncedVideoDecoderFrameSource _frameSource;

        VideoDescription _videoDescription;

        float _volume;
        bool _paused;

        public VideoStreamingNode(Game game) : base(game)
        {
            _volume = 1;
            // Going through the property fetches the matching submix voice; Init reads that voice
            // only when it creates the decoder, so later category changes do not reach an existing
            // decoder.
            VoiceCategory = VoiceCategory.Streaming;

            Stream = new Reference<Stream>();
            // Subscribed for the node's lifetime and removed in Dispose.
            GraphicsDevice.DeviceReady += GraphicsDevice_ContextReady;
        }

        public VoiceCategory VoiceCategory
        {
            get { return _voiceCategory; }
            set
            {
                if (_voiceCategory != value)
                {
                    _voiceCategory = value;
                    _submixVoice = Game.AudioSupport.SubmixVoiceManager.GetVoice(_voiceCategory);
                }
            }
        }

        public float Volume
        {
            get { return _volume; }
            set
            {
                _volume = value;

                if (_frameSource != null)
                {
                    _frameSource.SetVolume(_volume);
                }
            }
        }

        public event Action<bool> PausedChanged;

        public bool Paused
        {
            get { return _paused; }
            set
            {
                if (_paused != value)
                {
                    if (_frameSource != null)
                    {
                        // Pausing also mutes the source with volume 0, and unpausing restores the
                        // stored _volume. Without a source only the flag changes, and Init applies
                        // it later.
                        _frameSource.SetVolume(value ? 0 : _volume);
                        _frameSource.SetPause(value);
                    }

                    _paused = value;
                    // Raised only on an actual change of the flag.
                    if (PausedChanged != null) PausedChanged(_paused);
                }
            }
        }

        public VideoDescription VideoDescription
        {
            get { return _videoDescription; }
            set
            {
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

        public bool IsDecoderInitialized { get { return VideoDescription != null; } }
        /// <summary>
        /// Draw pulls frames only while this is true; derived nodes can override it to stop frame
        /// pulls for other reasons.
        /// </summary>
        protected virtual bool CanUpdate { get { return !_paused; } }

        private void GraphicsDevice_ContextReady()
        {
            // When the device becomes ready while the node is in the update-render loop, the
            // source is notified and a frame is fetched at once on the immediate context.
            if (InUpdateRenderLoop && _frameSource != null)
            {
                _frameSource.ContextReady();
                VideoFrame = _frameSource.GetFrame(GraphicsDevice.ImmediateContext);
            }
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            Init();
        }

        protected override System.Threading.Tasks.Task OnInitializeAsync()
        {
            Init();
            return base.OnInitializeAsync();
        }

        private void Init()
        {
            // Clearing first means a missing stream or a null decoder leaves the node with no
            // source and no frame.
            VideoFrame = null;
            _frameSource = null;

            if (Stream.Value != null)
            {
                IAudioSyncedVideoDecoder decoder = Game.MediaProviders.GetProvider<IVideoDecoderProvider>().GetAudioSyncedVideoDecoder(Stream.Value, _submixVoice);
                if (decoder != null)
                {
                    _frameSource = new AudioSyncedVideoDecoderFrameSource(GraphicsDevice, decoder);
                    _frameSource.SetVolume(_volume);
                    _frameSource.SetPause(_paused);

                    VideoDescription = decoder.Description;
                }
            }
        }

        protected override void OnDeinitialize()
        {
            base.OnDeinitialize();

            if (_frameSource != null)
            {
                _frameSource.Dispose();
            }
        }

        public event Action LastFrameReached;

        public override void Draw(RenderContext renderContext)
        {
            bool lastFrame = false;

            if (_frameSource != null && CanUpdate)
            {
                VideoFrame = _frameSource.GetFrame(renderContext.DeviceContext);

                if (VideoFrame != null)
                {
                    // Example: with TotalFrames 300, the frame numbered 299 marks the end; frames
                    // that are not Evtero.Video.VideoFrame never count as last.
                    if (VideoFrame is Evtero.Video.VideoFrame decoded && decoded.FrameNumber == VideoDescription.TotalFrames - 1)
                    {
                        lastFrame = true;
                    }
                }
            }

            // The event is raised after base.Draw, so the last frame is drawn before handlers run.
            base.Draw(renderContext);

            if (lastFrame && LastFrameReached != null)
                LastFrameReached();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Stream.Dispose();
                GraphicsDevice.DeviceReady -= GraphicsDevice_ContextReady;
            }

            base.Dispose(disposing);
        }
    }
}
