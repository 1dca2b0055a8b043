/*
 * Plays video through a VideoPlayerComponent built from the game's player and data-source
 * providers and the current display size. Each Update pulls the player's latest frame, copies its
 * source rectangle into the texture renderer and resizes the renderer to the size the component
 * calculates, before the base update runs. Initialization, deinitialization and disposal are
 * forwarded to the component.
 */
using System;
using Evtero.Content;
using Evtero.Components;
using Evtero.Media;
using Evtero.Models;
using Evtero.Audio;
using Evtero.Renderers;
using Evtero.Scene;
using Evtero.Video;
using Evtero.Threading;
using Evtero.Scene.Components;

namespace Evtero.Scene.V3
{
    public class VideoPlayerNode : VideoFrameNode
    {
        public readonly VideoPlayerComponent PlayerComponent;

        public VideoPlayerNode(Game game) : base(game)
        {
            PlayerComponent = new VideoPlayerComponent(Game.MediaProviders.GetProvider<IVideoPlayerProvider>(), Game.MediaProviders.GetProvider<IVideoPlayerDataSourceProvider>(), Game.GameView.CurrentDisplayMode.Size);
            FrameFormat = PlayerComponent.Player.FrameFormat;
            TextureRenderer.StretchMode = StretchMode.Bound;
        }

        public override void Update(GameTime time, TransformModel transformModel, AbstractModel[] customModels)
        {
            VideoFrame = PlayerComponent.Player.GetFrame();
            if (VideoFrame != null)
            {
                // The cast expects the player to return VideoPlayerFrame instances; any other
                // non-null frame type throws InvalidCastException here.
                VideoPlayerFrame frame = (VideoPlayerFrame)VideoFrame;
                TextureRenderer.SourceFrame = frame.SourceRect;
                Size size;
                PlayerComponent.CalculateRenderSize(frame, out size);

                // Size is reassigned only when it differs, so a steady frame size leaves the
                // renderer untouched.
                if (!TextureRenderer.Size.Equals(size))
                {
                    TextureRenderer.Size = size;
                }
            }

            base.Update(time, transformModel, customModels);
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            PlayerComponent.Initialize();
        }


        /// <summary>
        /// Here the component initializes before the base async initialization, while OnInitialize
        /// runs the base first.
        /// </summary>
        protected override System.Threading.Tasks.Task OnInitializeAsync()
        {
            PlayerComponent.Initialize();
            return base.OnInitializeAsync();
        }

        protected override void OnDeinitialize()
        {
            PlayerComponent.Deinitialize();
            base.OnDeinitialize();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The component is disposed only on explicit disposal, not on the finalizer path.
                PlayerComponent.Dispose();
            }

            base.Dispose(disposing);
        }

    }
}
