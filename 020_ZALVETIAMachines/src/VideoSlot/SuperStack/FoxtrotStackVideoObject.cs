/*
 * Holds one non-looping main video and a list of icon videos that play alongside it.
 * CreateExpandedVideo builds and sizes the main video and hooks its player's Started and Done
 * events. Those events show or hide both this object and the main video, and start or stop every
 * icon video. DrawSelf draws only the icon videos, using this object's world transform.
 */
using Evtero;
using Evtero.Content;
using Evtero.Graphics;
using Evtero.Renderers;
using Evtero.Scene.V1;
using Evtero.Scene.V2;
using Slots.Common;
using System.Collections.Generic;
using MonoRectangle = Evtero.Rectangle;
using MonoVector2 = Evtero.Vector2D;
using vec2 = Evtero.Vector2D;
using ZALVETIA.Machines.VideoSlot.VideoSlot;

namespace ZALVETIA.Machines.VideoSlot.SuperStack
{
    public class FoxtrotStackVideoObject : SceneObject
    {

        /// <summary>
        /// Content manager handed to each VideoSceneObject that CreateExpandedVideo builds.
        /// </summary>
        private readonly IContentManager _manager;

        public List<IconVideo> AdditionalVideos { get; private set; }

        public VideoSceneObject MainVideo { get; private set; }

        public FoxtrotStackVideoObject(SlotsGame game, IContentManager manager)
        : base(game)
        {
            _manager = manager;
            AdditionalVideos = new List<IconVideo>();
        }

        public bool HasVideo
        {
            get
            {
                return MainVideo != null;
            }
        }

        public void CreateExpandedVideo(string videoFilePath, Size size)
        {
            var video = new VideoSceneObject(Game, _manager)
            {
                VideoName = videoFilePath
            };

            video.Initialize();
            // Without a player (no such file) or a video description it returns early, and MainVideo
            // keeps its previous value.
            if (video.VideoPlayer?.VideoDescription == null) return;
            video.VideoPlayer.Loop = false;

            // The video is fitted into the caller's size and centred on both axes.
            video.TextureRenderer.StretchMode = StretchMode.Fit;
            video.Size = size;
            video.TextureRenderer.VerticalAlignment = VAlignment.Center;
            video.TextureRenderer.HorizontalAlignment = HAlignment.Center;
            
            // Start and Done both read MainVideo, so they rely on the assignment on the next line.
            video.VideoPlayer.Started += Start;
            video.VideoPlayer.Done += Done;
            MainVideo = video;
        }

        public void AddAdditionalVideo(IconVideo iconVideo)
        {
            // Null icon videos are ignored. Duplicates are kept and are started, stopped and drawn
            // once per entry.
            if (iconVideo == null)
                return;

            AdditionalVideos.Add(iconVideo);
        }

        public void Pause(bool pause)
        {
            // Pausing affects only the icon videos; the main video's player is left as it is.
            if (pause)
                AdditionalVideos.ForEach(p => p.Stop());
            else
                AdditionalVideos.ForEach(p => p.Start());
        }

        private void Start()
        {
            // Handler for the main player's Started event: shows this object and the main video
            // and starts every icon video.
            Visible = true;
            MainVideo.Visible = true;
            AdditionalVideos.ForEach(p => p.Start());
        }

        private void Done()
        {
            // Handler for the main player's Done event: hides both and stops every icon video.
            Visible = false;
            MainVideo.Visible = false;
            AdditionalVideos.ForEach(p => p.Stop());
        }

        public void Clear()
        {
            // Only empties the icon list. MainVideo and its event handlers stay in place, so
            // HasVideo is still true.
            AdditionalVideos.Clear();
        }

        protected override void DrawSelf(RenderContext renderContext)
        {
            if (AdditionalVideos == null) return;
            foreach (var item in AdditionalVideos)
            {
                // Each icon video draws with this object's world transform, so it moves with this
                // object.
                item.Draw(renderContext, RenderSupport, TransformModel.WorldTransform.Transform);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Drops the references to the icon videos and the main video before base disposal; the
            // icon videos themselves are not disposed here.
            AdditionalVideos?.Clear();
            MainVideo = null;
            base.Dispose(disposing);
        }
    }
}
