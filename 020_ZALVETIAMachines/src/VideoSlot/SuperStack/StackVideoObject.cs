/*
 * Plays a main video and any number of extra videos as one group. CreateExpandedVideo wraps the
 * main video in a container placed over a given parent, and both the container and the extra
 * videos become children of this object. Pause, Start and Stop drive every player together.
 * isPaused blocks Start until Pause(false) is called. Clear stops the players and tears the group
 * down.
 */
using System.Collections.Generic;
using Evtero;
using Evtero.Content;
using Evtero.Renderers;
using Evtero.Scene.V1;
using Evtero.Scene.V2;
using MonoVector2 = Evtero.Vector2D;
using Slots.Common;
using Evtero.Components;
using Evtero.Video;

namespace ZALVETIA.Machines.VideoSlot.SuperStack
{
    public class StackVideoObject : SceneObject
    {

        private readonly IContentManager _manager;
        /// <summary>
        /// Wraps the main video; Clear treats a null value as having no main video.
        /// </summary>
        private SceneObject mainVideoContainer;
        /// <summary>
        /// Set by Pause; while true, Start does nothing.
        /// </summary>
        private bool isPaused;

        public List<VideoSceneObject> AdditionalVideos { get; private set; }

        public VideoSceneObject MainVideo { get; private set; }

        public StackVideoObject(SlotsGame game, IContentManager manager)
        : base(game)
        {
            _manager = manager;
            AdditionalVideos = new List<VideoSceneObject>();
            // The same int.MaxValue draw order is given to the container in CreateExpandedVideo.
            DrawOrder = int.MaxValue;
        }

        public bool HasVideo
        {
            get
            {
                // False when the video file produced no player, and then Pause and Start do
                // nothing.
                return MainVideo != null && MainVideo.VideoPlayer != null;
            }
        }

        public void CreateExpandedVideo(string videoFilePath, SceneObject parent, bool alignByCenter = true)
        {
            VideoSceneObject video = new VideoSceneObject(Game, _manager)
            {
                VideoName = videoFilePath
            };

            video.Initialize();

            // Without a player nothing is kept: the new object is dropped and MainVideo keeps its
            // previous value.
            if (video.VideoPlayer == null)
                return;

            video.VideoPlayer.Loop = false;

            video.TextureRenderer.StretchMode = StretchMode.Fit;
            video.Size = parent.Size;

            if (alignByCenter)
            {
                // The offset compares this object's size with the video's, which equals the
                // parent's. With this object at 400x300 and the parent at 200x100, the video sits
                // at (100, 100) inside the container.
                video.TransformModel.Position = new MonoVector2((Size.Width - video.Size.Width) / 2, (Size.Height - video.Size.Height) / 2);
            }

            video.RenderStates.BlendState = RenderSupport.BlendStatesManager.AlphaBlend;

            mainVideoContainer = new SceneObject(this.Game);
            mainVideoContainer.AddChild(video);
            mainVideoContainer.DrawOrder = int.MaxValue;
            // The container copies the parent's local position and size rather than becoming the
            // parent's child.
            mainVideoContainer.TransformModel.Position = parent.TransformModel.Position;
            mainVideoContainer.Size = parent.Size;
            MainVideo = video;
            this.AddChild(mainVideoContainer);
        }

        public void AddAdditionalVideo(VideoSceneObject iconVideo)
        {
            if (iconVideo == null)
                return;

            AdditionalVideos.Add(iconVideo);
            // Extra videos are drawn as direct children of this object, not of the container.
            base.AddChild(iconVideo);
        }

        public void Pause(bool pause)
        {
            if (!HasVideo)
                return;

            // isPaused is only updated when a video exists.
            isPaused = pause;
            if (pause)
                Stop();
            else
                Start();
        }

        public void Start()
        {
            if (isPaused || !HasVideo)
                return;

            // Every player is started with 0, the main one first.
            MainVideo.VideoPlayer.Start(0);
            AdditionalVideos.ForEach(p => p.VideoPlayer.Start(0));
        }

        private void Stop()
        {
            MainVideo.VideoPlayer.Stop();
            AdditionalVideos.ForEach(p => p.VideoPlayer.Stop());
        }

        public void Clear()
        {
            // Without a main video Clear does nothing, so extra videos added on their own stay in
            // the list and remain children.
            if (mainVideoContainer == null)
                return;

            Stop();

            // The container is removed and disposed, then its children are removed and disposed.
            // The extra videos are only detached from this object, not disposed.
            RemoveChild(mainVideoContainer, ComponentRemoveMode.RemoveAndDispose);
            mainVideoContainer.RemoveAllChildren(ComponentRemoveMode.RemoveAndDispose);
            AdditionalVideos.ForEach(p => RemoveChild(p, ComponentRemoveMode.Remove));
            AdditionalVideos.Clear();
            // The main player is disposed before the video object. Both references are then reset,
            // so HasVideo becomes false.
            MainVideo.VideoPlayer?.Dispose();
            MainVideo.Dispose();
            MainVideo = null;
            mainVideoContainer = null;
        }
    }
}
