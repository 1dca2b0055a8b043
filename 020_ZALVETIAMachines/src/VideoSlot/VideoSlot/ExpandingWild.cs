/*
 * Plays expanding-wild videos over reels that show a configured wild icon, and gives the
 * rectangles and delays the line display needs around them. Create reads square offsets, measures
 * the full wild video's duration, finds one container per reel and opens a shared reel video; it
 * returns null when it cannot. CreateWildIconVideo records which reels carry wilds in m_wildReel,
 * and OnLinesCycleAnimationStarted then builds, caches and plays a video pair per recorded reel,
 * raising Done when the first new pair's second video ends, or at once when no reel is recorded.
 * DestroyWildAnimation and Dispose tear down the cache and event handlers.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Content;
using Evtero.Media;

using Evtero.Scene;
using Evtero.Scene.V1;
using Evtero.Scene.V2;
using Evtero.Scene.V3;
using Evtero.Video;
using Slots.Common;
using Slots.Common.Screen;
using Evtero.Graphics.Effects;
using ZALVETIA.Machines.Shared;
using ReelsEngine;
using Evtero.Events;

namespace ZALVETIA.Machines.VideoSlot.VideoSlot
{
    /// <summary>
    /// A caller must use the instance returned by Create, because Create is what fills the
    /// containers, offsets and shared video.
    /// </summary>
    class ExpandingWild : IDisposable
    {
        private int WILD_ICON;
        private readonly IDispatcher _dispatcher;

        private List<SceneObject> m_wildContainers = new List<SceneObject>();
        /// <summary>
        /// Maps a reel index to the ID passed to GetFullWildAnimation; only the first ID recorded
        /// for a reel is kept.
        /// </summary>
        private Dictionary<int, int> m_wildReel = new Dictionary<int, int>();
        /// <summary>
        /// Video pairs already built for a reel, reused on later line cycles until
        /// DestroyWildAnimation.
        /// </summary>
        private Dictionary<int, WildVideos> m_wildVideosCached = new Dictionary<int, WildVideos>();

        /// <summary>
        /// One player shared by every IconVideo that CreateWildIconVideo returns.
        /// </summary>
        private VideoPlayer m_wildReelVideo;

        /// <summary>
        /// Percentages of the container size trimmed from the wild square in CreateSquare.
        /// </summary>
        private float m_squareWidthOffset;
        private float m_squareHeightOffset;
        /// <summary>
        /// Taken from a temporary reel-0 animation in Create and used by GetDelay.
        /// </summary>
        private float m_wildVideoDuration;
        private PluginConfiguration m_configuration;
        private SlotsGame m_game;
        private IContentManager m_contentManager;
        private SceneObject m_scene;
        private Vector2D m_scale;
        private int m_reelsCount;

        public int WildIcon
        {
            get { return WILD_ICON; }
            set { WILD_ICON = value; }
        }

        public int ReelsCount
        {
            get { return m_reelsCount; }
            set { m_reelsCount = value; }
        }

        public ExpandingWild(IDispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        #region Public methods

        /// <summary>
        /// Returns null when the square offset key is missing or the reel-0 wild animation cannot
        /// be created.
        /// </summary>
        public ExpandingWild Create(PluginConfiguration configuration, SlotsGame game, IContentManager contentManager, SceneObject scene, Vector2D scale)
        {
            m_configuration = configuration;
            m_game = game;
            m_contentManager = contentManager;
            m_scene = scene;
            m_scale = scale;
            // Expected as "width;height", both parsed with Convert.ToSingle; both parts are
            // required.
            string squareOffset = m_configuration.GetValue(ConfigurationSectionType.Bonus, "wildSquareOffset");
            string expandingWildPlaceholderFormat = m_configuration.GetValue(ConfigurationSectionType.Scene, "expandingWildPlaceholderFormat");

            if (!string.IsNullOrEmpty(squareOffset))
            {
                string[] wh = squareOffset.Split(';');

                m_squareWidthOffset = Convert.ToSingle(wh[0]);
                m_squareHeightOffset = Convert.ToSingle(wh[1]);
                // Built only to read its duration and then disposed on the game thread.
                var wildVideo = GetFullWildAnimation(0);
                if (wildVideo == null)
                {
                    return null;
                }
                m_wildVideoDuration = wildVideo.Duration;
                _dispatcher.ToGameThreadAsync(() => wildVideo.Dispose());

                // Five containers are looked up whatever ReelsCount is; the fallback format takes
                // a 0-based index, and a null result is stored as it is.
                for (int i = 0; i < 5; i++)
                {
                    SceneObject p = m_scene.FindById<SceneObject>(string.Format("wild{0}.placeholder", i + 1))
                        ?? m_scene.FindById<SceneObject>(string.Format(expandingWildPlaceholderFormat, i));
                    m_wildContainers.Add(p);
                }

                m_wildReelVideo = GetWildReelVideo();

                return this;
            }

            return null;
        }

        /// <summary>
        /// Detaches and disposes every cached pair, clears both maps and drops all Done
        /// subscribers, so wilds must be registered again through CreateWildIconVideo.
        /// </summary>
        public void DestroyWildAnimation()
        {
            foreach (KeyValuePair<int, WildVideos> wild in m_wildVideosCached)
            {
                m_wildContainers[wild.Key].RemoveChild(wild.Value.firstWild, Evtero.Components.ComponentRemoveMode.Dispose);
                m_wildContainers[wild.Key].RemoveChild(wild.Value.secondWild, Evtero.Components.ComponentRemoveMode.Dispose);
                wild.Value.Visible(false);
                wild.Value.Stop();
                wild.Value.Dispose();
            }

            m_wildVideosCached.Clear();
            m_wildReel.Clear();


            Done = null;
        }

        public event Action Done;

        /// <summary>
        /// Done fires right away when no wild reel is recorded; otherwise it comes from the end of
        /// a video.
        /// </summary>
        public void OnLinesCycleAnimationStarted()
        {
            bool once = false;
            // With nothing recorded there is no video whose end could raise Done.
            if (m_wildReel.Count == 0)
            {
                if (Done != null)
                {
                    Done();
                }
                return;
            }
            foreach (KeyValuePair<int, int> key in m_wildReel)
            {
                // A cached pair only restarts its second video; the Done hook attached when the
                // pair was built stays on that player.
                if (m_wildVideosCached.ContainsKey(key.Key))
                {
                    m_wildContainers[key.Key].DrawOrder = int.MaxValue;
                    WildVideos wild;
                    m_wildVideosCached.TryGetValue(key.Key, out wild);
                    if (wild != null)
                    {
                        wild.secondWild.VideoPlayer.Start();
                        wild.secondWild.Visible = true;
                    }
                    continue;
                }
                // The recorded reel ID picks which per-reel video to load; a null result skips the
                // reel.
                WildVideos w = GetFullWildAnimation(key.Value);
                if (w == null)
                {
                    continue;
                }
                m_wildVideosCached.Add(key.Key, w);
                m_wildContainers[key.Key].DrawOrder = int.MaxValue;
                m_wildContainers[key.Key].AddChild(w.firstWild);
                m_wildContainers[key.Key].AddChild(w.secondWild);
                // Centres each video in its container; a 200-wide container with a 180-wide video
                // gives x = 10.
                w.firstWild.TransformModel.Position = new Vector2D((m_wildContainers[key.Key].Size.Width - w.firstWild.Size.Width) / 2, (m_wildContainers[key.Key].Size.Height - w.firstWild.Size.Height) / 2);
                w.secondWild.TransformModel.Position = new Vector2D((m_wildContainers[key.Key].Size.Width - w.secondWild.Size.Width) / 2, (m_wildContainers[key.Key].Size.Height - w.secondWild.Size.Height) / 2);
                // Only the first newly built pair forwards its end to Done, so Done is raised once
                // per cycle.
                if (!once)
                {
                    w.secondWild.VideoPlayer.Done += () =>
                    {
                        if (Done != null)
                        {
                            Done();
                        }
                    };
                    once = true;
                }
                w.Play();
            }
        }

        /// <summary>
        /// Returns a zero-length action unless wilds are recorded and some reel shows the wild;
        /// otherwise the length is the wild video duration minus the given duration, for example
        /// 2500 - 1000 = 1500.
        /// </summary>
        public EmptyIntervalAction GetDelay(ReelSceneObject[] reelsSceneObjects, float duration)
        {
            EmptyIntervalAction action = new EmptyIntervalAction(0);
            if (m_wildReel.Count == 0)
            {
                return action;
            }
            for (int i = 0; i < ReelsCount; i++)
            {
                if (HasWildIcon(reelsSceneObjects[i]))
                {
                    action.DurationInMilliseconds = (int)Math.Round(m_wildVideoDuration - duration);
                    break;
                }
            }
            return action;
        }

        /// <summary>
        /// Position pos is read row-major: with 5 reels, pos 7 is reel 2, row 1.
        /// </summary>
        public RectangleF CreateSquare(int pos, ReelSceneObject[] reelsSceneObjects)
        {
            int reel = pos % ReelsCount;
            int row = pos / ReelsCount;
            ReelSceneObject reelObject = reelsSceneObjects[reel];
            SceneObject p = reelObject.GetIconPlaceholder(row);
            RectangleF rect = new RectangleF(p.TransformModel.Position.X * m_scale.X, p.TransformModel.Position.Y * m_scale.Y, p.Size.Width * m_scale.X, p.Size.Height * m_scale.Y);

            if (HasWildIcon(reelObject))
            {
                // On a wild reel the square covers the whole container, trimmed by the offsets and
                // kept centred: a width of 200 with a 10% offset gives dw 20, so x moves by 10 and
                // the width becomes 180.
                p = m_wildContainers[reel];
                float dw = (p.Size.Width * m_squareWidthOffset) / 100;
                float dh = (p.Size.Height * m_squareHeightOffset) / 100;
                rect = new RectangleF((p.TransformModel.Position.X + (dw * 0.5f)) * m_scale.X, (p.TransformModel.Position.Y + (dh * 0.5f)) * m_scale.Y, (p.Size.Width - dw) * m_scale.X, (p.Size.Height - dh) * m_scale.Y);
            }

            return rect;
        }
        #endregion

        #region Private methods
        /// <summary>
        /// True when any displayed icon on the reel equals WildIcon.
        /// </summary>
        private bool HasWildIcon(ReelSceneObject reel)
        {
            foreach (int i in reel.DisplayedIcons)
            {
                if (i == WildIcon)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Opens the configured video or the default path; it returns null when no stream opens or
        /// no decoder accepts it.
        /// </summary>
        private VideoPlayer GetWildReelVideo()
        {
            VideoPlayer player = null;
            string WildReelVideoName = m_configuration.GetValue(ConfigurationSectionType.Bonus, "wild_expand_video");
            var videoStream = m_contentManager.OpenStream(WildReelVideoName ?? "slot/video_wild.bik");

            if (videoStream != null)
            {
                IVideoDecoder decorder = m_game.MediaProviders.GetProvider<IVideoDecoderProvider>().GetVideoDecoder(videoStream);

                // Without a decoder the stream is disposed here, because no player takes it over.
                if (decorder != null)
                    player = new VideoPlayer(m_game.Platform, m_scene.FramePulse, decorder);
                else
                    videoStream.Dispose();
            }
            return player;
        }

        /// <summary>
        /// Returns null when the shared reel video could not be created.
        /// </summary>
        public IconVideo CreateWildIconVideo(int pos, int reelId)
        {
            int reel = pos % ReelsCount;
            int row = pos / ReelsCount;
            VideoPlayer vplayer = m_wildReelVideo;

            if (vplayer == null) return null;

            SceneObject wildContainer = m_wildContainers[reel];
            // Takes the container's world position, removes its origin and adds half its scaled
            // size, giving the container centre in scaled coordinates.
            Vector2D posit = (wildContainer.TransformModel.WorldTransform.Position - new Vector2D(wildContainer.TransformModel.Origin.X, wildContainer.TransformModel.Origin.Y) + new Vector2D((wildContainer.Size.Width * 0.5f) * m_scale.X, (wildContainer.Size.Height * 0.5f) * m_scale.Y));

            // Registration happens only the first time for each reel; later calls for the same
            // reel keep the first reelId.
            if (!m_wildReel.ContainsKey(reel))
                m_wildReel.Add(reel, reelId);

            return new IconVideo(vplayer, m_game, WildIcon, reel, row, posit);
        }

        public Effect GetVideoConversionEffect(VideoPlayer player)
        {
            return null;
        }

        /// <summary>
        /// The first video comes from the per-reel key and the second from the shared key, and each
        /// falls back to the same numbered default path.
        /// </summary>
        public WildVideos GetFullWildAnimation(int reelIndex)
        {
            string WildVideoName = m_configuration.GetValue(ConfigurationSectionType.Bonus, "wild_expand_video_" + reelIndex);
            string WildReelVideoName = m_configuration.GetValue(ConfigurationSectionType.Bonus, "wild_expand_video");
            VideoSceneObject wildContainer = new VideoSceneObject(m_game, m_contentManager, null);
            wildContainer.VideoName = WildVideoName ?? string.Format("slot/video_wild{0}.bik", reelIndex);
            wildContainer.Initialize();

            VideoSceneObject wildReelContainer = new VideoSceneObject(m_game, m_contentManager, null);
            wildReelContainer.VideoName = WildReelVideoName ?? string.Format("slot/video_wild{0}.bik", reelIndex);
            wildReelContainer.Initialize();
            // The result of Init is returned as it is, and callers check it for null.
            WildVideos empty = new WildVideos(ref wildContainer, ref wildReelContainer);

            return empty.Init();
        }

        /// <summary>
        /// Releases the cached pairs and the shared reel video, then empties the container list so
        /// the instance is no longer usable.
        /// </summary>
        public void Dispose()
        {
            DestroyWildAnimation();
            if (m_wildReelVideo != null)
                m_wildReelVideo.Dispose();

            m_wildContainers.Clear();
            m_wildReel.Clear();
        }

        #endregion
    }


}
