/*
 * Plays a video from Stream with audio synchronized through a submix voice chosen by
 * VoiceCategory. Volume and Paused are stored on the object and pushed to the frame source
 * whenever one exists, including at OnInitialize, so they may be set before or after
 * initialization. Each draw fetches the current frame while CanUpdate allows and raises
 * LastFrameReached on the last frame, and the device-ready callback refreshes the frame.
 * Subclasses can override CanUpdate to hold frame fetching.
 */
using System;
using System.IO;
using Evtero.Audio;
using Evtero.Components;
using Evtero.Content;
using Evtero.Graphics;
using Evtero.Graphics.Effects;
using Evtero.Media;
using Evtero.Models;
using Evtero.Renderers;
using Evtero.Utils;
using Evtero.Video;

namespace Evtero.Scene.V2
{
    /// <summary>
    ///     Renderer of the frame
    /// </summary>
    public class VideoStreamingSceneObject : VideoFrameSceneObject
    {
        private VoiceCategory _voiceCategory;

        private SubmixVoice _submixVoice;

        private AudioSyncedVideoDecoderFrameSource _frameSource;

        private float _volume;

        private bool _paused;

        public readonly Reference<Stream> Stream;

        public event Action LastFrameReached;

        public event Action<bool> PausedChanged;

        public VideoStreamingSceneObject(Game game) : base(game)
        {
            // The volume defaults to full; the VoiceCategory setter looks up the submix voice for
            // the category.
            _volume = 1f;
            VoiceCategory = VoiceCategory.Av;
            Stream = new Reference<Stream>();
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
                    // The voice is looked up only when the category changes, and it is used only
                    // when the next OnInitialize builds the decoder.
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

        public bool Paused
        {
            get { return _paused; }
            set
            {
                if (_paused != value)
                {
                    if (_frameSource != null)
                    {
                        // Pausing mutes by setting the volume to 0 while keeping _volume, so
                        // unpausing restores the last chosen volume.
                        _frameSource.SetVolume(value ? 0 : _volume);
                        _frameSource.SetPause(value);
                    }

                    _paused = value;
                    if (PausedChanged != null)
                    {
                        PausedChanged(_paused);
                    }
                }
            }
        }

        public bool IsDecoderInitialized
        {
            get { return VideoDescription != null; }
        }

        /// <summary>
        /// While this is false, DrawSelf stops pulling frames and the base keeps drawing the last
        /// VideoFrame.
        /// </summary>
        protected virtual bool CanUpdate
        {
            get { return !_paused; }
        }

        private void GraphicsDevice_ContextReady()
        {
            if (InUpdateRenderLoop)
            {
                if (_frameSource != null)
                {
                    _frameSource.ContextReady();
                    VideoFrame = _frameSource.GetFrame(GraphicsDevice.ImmediateContext);
                }
            }
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            // State from an earlier initialization is dropped before a new decoder is tried; if
            // none is returned, nothing plays.
            VideoFrame = null;
            _frameSource = null;

            if (Stream.Value != null)
            {
                IAudioSyncedVideoDecoder decoder = Game.MediaProviders
                    .GetProvider<IVideoDecoderProvider>().GetAudioSyncedVideoDecoder(Stream.Value, _submixVoice);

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

        protected override void DrawSelf(RenderContext renderContext)
        {
            if (_frameSource != null && CanUpdate)
            {
                VideoFrame = _frameSource.GetFrame(renderContext.DeviceContext);

                if (VideoFrame != null)
                {
                    // The check runs on every draw with no flag, so with TotalFrames 250 the event
                    // is raised on each draw that returns frame 249.
                    if (VideoFrame.FrameNumber == VideoDescription.TotalFrames - 1)
                    {
                        if (LastFrameReached != null)
                        {
                            LastFrameReached();
                        }
                    }
                }
            }

            base.DrawSelf(renderContext);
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
