/*
 * Adds a super-stack video feature and a custom reel anticipation to the video slot. FillVideos
 * records icon ids by position in m_iconMap. GetSuperStack pads that map and passes it to a
 * SuperStackDetector. GetAdditionalVideoAction turns a detected stack into a StackVideoObject over
 * a scene placeholder, wrapped in a VideoAction whose start and end hide and restore the covered
 * icons and raise the two events. Stop sets each reel's result and computes per-reel anticipation
 * flags, which UpdateAnticipationReel later reads, so Stop has to run first. The stack video is
 * removed on its own Done, on ClearLines and on Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Content;
using Evtero.Ext.Utils;
using Evtero.Renderers;
using Evtero.Scene.V1;
using Evtero.Scene.V2;
using Evtero.Utils;
using Evtero.Video;
using Slots.Common;
using Slots.Common.Screen;
using Slots.Common.API.Model.Machine;
using XLog;
using ZALVETIA.Machines.VideoSlot.SuperStack;
using ZALVETIA.Machines.Slot.Actions.NoWinLines;
using ZALVETIA.Machines.Slot.Common.SuperStack;
using ZALVETIA.Machines.VideoSlot.VideoSlot;

namespace ZALVETIA.Machines.Slot.VideoSlot.VideoSlot
{
    class Slot21 : ZALVETIA.Machines.VideoSlot.VideoSlot.Slot
	{
        #region events
        /// <summary>
        /// Raised when the stack video begins, carrying the stack's IconId + 1, so icon id 4 is
        /// sent as 5.
        /// </summary>
        public event Action<int> AdditionalVideoStarted;
        /// <summary>
        /// Raised when the stack video ends, before its resources are removed, with the same IconId
        /// + 1 value.
        /// </summary>
        public event Action<int> AdditionalVideoDone;
        #endregion
		#region Fields
        /// <summary>
        /// Smallest stack the detector accepts, passed to it as a 3 by 3 size.
        /// </summary>
        private const int MinStackSize = 3;
        /// <summary>
        /// Sole entry of the detector's icon list, and the id for which GetVideoFilePath builds a
        /// width-based file name.
        /// </summary>
        private const int WildIconId = 2;
        private IContentManager m_slotContentManager;
        /// <summary>
        /// Current stack video, set in GetAdditionalVideoAction and nulled by
        /// RemoveAdditionalVideo; while it is null, Pause does nothing.
        /// </summary>
        public StackVideoObject StackVideo{ get; private set; }
        /// <summary>
        /// Per-reel flags written by VerifyAnticipationResult during Stop, null until a Stop
        /// iterates a non-empty anticipation map, and indexed by UpdateAnticipationReel.
        /// </summary>
        private bool[] anticipationFlags = null;
        /// <summary>
        /// Parent of the placeholder the stack video was attached to, kept so RemoveAdditionalVideo
        /// detaches the video from that same node.
        /// </summary>
        private SceneObject stackParent;
        #endregion
        public Slot21(SlotsGame game, IContentManager commonContentManager, IDispatcher dispatcher) : base(game, commonContentManager, dispatcher)
        {
            m_slotContentManager = commonContentManager;
        }

        /// <summary>
        /// Keeps the first icon id seen at each position; later calls for a recorded position leave
        /// the map unchanged, so entries gathered across win lines survive for GetSuperStack.
        /// </summary>
        protected override void FillVideos(ref List<IDrawableIcon> videos, int icon, int pos, WinLineResult resultWinLine, List<List<int>> viewReels)
        {
            if (!m_iconMap.ContainsKey(pos)) 
            {
                m_iconMap.Add(pos, icon);
            }
            base.FillVideos(ref videos, icon, pos, resultWinLine, viewReels);
        }

        /// <summary>
        /// Returns one fixed sound name for any reel as soon as an anticipation item reports
        /// IsAnticipation, and null when none does or the map is empty.
        /// </summary>
        public override string GetAnticipationSound(int reelIndex)
        {
            string sound = null;
            foreach (KeyValuePair<int, AnticipationItem> pair in m_anticipationMap)
            {
                if (pair.Value.IsAnticipation)
                    return "anticipationSound_8_0";
            }
            return sound;
        }

        #region Super moments
        public SuperStackDescription GetSuperStack(SpinResult result)
        {
            // Positions never filled by FillVideos get -1, so the detector sees an entry for every
            // cell of the grid, for example 15 entries for 3 rows and 5 reels.
            for (int i = 0; i < IconsCount * ReelsCount; i++) 
            {
                if (!m_iconMap.ContainsKey(i)) 
                {
                    m_iconMap.Add(i, -1);
                }
            }
            SuperStackDetector detector = new SuperStackDetector(
                new Evtero.Size(MinStackSize, MinStackSize), 
                new Evtero.Size(ReelsCount, IconsCount), 
                new List<int> { WildIconId });
            detector.IconOrdinalPositionMap = m_iconMap;
            // A null detector result becomes a default description, so callers can test IsValid
            // without a null check.
            return detector.GetSuperStack(result) ?? new SuperStackDescription();
        }

        /// <summary>
        /// Yields a zero-length empty action when no valid stack is found, the placeholder is
        /// missing or the expanded video has no video.
        /// </summary>
        protected override AbstractIntervalAction GetAdditionalVideoAction(SpinResult result)
        {
            SuperStackDescription superStack = GetSuperStack(result);
            if (superStack.IsValid) {
                // Placeholder id joins the stack column and width: Position.X 1 with Width 3 gives
                // "video13.placeholder".
                SceneObject placeholder = Scene.FindById<SceneObject>(string.Format("video{0}{1}.placeholder", superStack.Position.X, superStack.Size.Width));
                if (placeholder != null) {
                    stackParent = placeholder.Parent;
                    StackVideoObject stackVideo = new StackVideoObject(m_game, m_slotContentManager);
                    stackVideo.CreateExpandedVideo(GetVideoFilePath(superStack), placeholder, false);
                    stackVideo.Size = placeholder.Size;
                    if (stackVideo.HasVideo) {
                        // Each extra icon listed in the description gets its own overlay video
                        // before the stack is attached to the scene.
                        superStack.AdditionalIcons.ForEach(icon => stackVideo.AddAdditionalVideo(CreateAdditionalVideo(icon)));
                        stackParent.AddChild(stackVideo);
                        // Stored on the property so the Beginning handler, Pause and
                        // RemoveAdditionalVideo all reach this video.
                        StackVideo = stackVideo;
                        // создаем действие
                        VideoAction videoAction = new VideoAction(stackVideo.MainVideo.VideoPlayer);
                        EventUtils.SubscribeFireOnceEvent(
                            handler => videoAction.Beginning += handler,
                            handler => videoAction.Beginning -= handler,
                            () => 
                        {
                            // основное появление доп. видио
                            StackVideo.Start();
                            // спрятать иконки столбца
                            SetAdditionalIconsVisibility(superStack, false);
                            // путь из free spins исключает переход в idle
                            if (!IsFreeSpins(result)) 
                            {
                                ToIdle();
                            }
                            // signal track
                            if (AdditionalVideoStarted != null) 
                            {
                                AdditionalVideoStarted(superStack.IconId + 1);
                            }
                        });
                        // подключаем удаление ресурсов
                        EventUtils.SubscribeFireOnceEvent(
                            handler => videoAction.Done += handler,
                            handler => videoAction.Done -= handler,
                            () => 
                        {
                            // signal track
                            if (AdditionalVideoDone != null) 
                            {
                                AdditionalVideoDone(superStack.IconId + 1);
                            }
                            // очищаем ресурсы доп. видио
                            RemoveAdditionalVideo();
                            // показываем обратно
                            SetAdditionalIconsVisibility(superStack, true);
                        });
                        return videoAction;
                    }
                }
            }
            return new EmptyIntervalAction(0);
        }

        /// <summary>
        /// Icon id 4 gives "slot/video_big_05.bik"; for the wild id 2 with width 3 the suffix is
        /// "01" plus "04", giving "slot/video_big_0104.bik".
        /// </summary>
        private static string GetVideoFilePath(SuperStackDescription superStackDescription)
        {
            string suffix = (superStackDescription.IconId + 1).ToString("D2");
            if (superStackDescription.IconId == WildIconId)
            {
                suffix = string.Format("01{0:D2}", superStackDescription.Size.Width + 1);
            }
            return string.Format("slot/video_big_{0}.bik", suffix);
        } 

        private void SetAdditionalIconsVisibility(SuperStackDescription superStackDescription, bool visible)
        {
            var iconsInfo = superStackDescription.AdditionalIcons;
            // Only the cells listed as additional icons are toggled, each by its reel and row.
            iconsInfo.ForEach(p => m_reelsSceneObjects[p.ReelId].SetIconVisible(p.RowId, visible));
        }

        protected VideoSceneObject CreateAdditionalVideo(IconInfo icon)
        {
            // Takes the player stored in m_videos for this icon id instead of loading a file by
            // name.
            VideoPlayer videoPlayer = m_videos[icon.IconId];
            VideoSceneObject additionalVideo = new VideoSceneObject(m_game, m_slotContentManager, videoPlayer);
            int videoWidth = (int)videoPlayer.VideoDescription.FrameWidth;
            int videoHeight = (int)videoPlayer.VideoDescription.FrameHeight;
            // Placeholder names are one-based, row first: row 0 of reel 2 is "slot13.placeholder".
            SceneObject madePlacehldr = Scene.FindById<SceneObject>(string.Format("slot{0}{1}.placeholder", icon.RowId + 1, icon.ReelId + 1));
            // Position minus origin gives the cell's top-left, plus half the size gives its
            // center. For position (100,200), origin (0,0) and size 150x120 the center is
            // (175,260); a 200x160 frame then starts at (75,180) before IconsOffsets is added.
            Vector2D videoPos = (madePlacehldr.TransformModel.Position - new Vector2D(madePlacehldr.TransformModel.Origin.X, madePlacehldr.TransformModel.Origin.Y)) + new Vector2D(madePlacehldr.Size.Width * 0.5f, madePlacehldr.Size.Height * 0.5f);
            additionalVideo.TransformModel.Position = new Vector2D(videoPos.X - videoWidth * 0.5f, videoPos.Y - videoHeight * 0.5f) + IconsOffsets[icon.IconId];
            // подключаем смесь альфа каналов
            additionalVideo.RenderStates.BlendState = Scene.RenderSupport.BlendStatesManager.AlphaBlend;
            return additionalVideo;
        }

        /// <summary>
        /// With the defaults the target is "video05.placeholder". The video is shown only while
        /// playing and is hung under the placeholder; null is returned when the file has no
        /// description or the placeholder is absent.
        /// </summary>
        public VideoSceneObject GetAdditionalVideo(string videoFilePath, int reelId = 0, int iconsCount = 5)
        {
            SceneObject madePlacehldr = Scene.FindById<SceneObject>(string.Format("video{0}{1}.placeholder", reelId, iconsCount));
            VideoSceneObject addVideo = new VideoSceneObject(m_game, m_slotContentManager);
            addVideo.VideoName = videoFilePath;
            addVideo.Initialize();
            addVideo.VideoPlayer.Loop = false;
            addVideo.TextureRenderer.StretchMode = StretchMode.Outside;
            // qa exception workaround
            if (addVideo.VideoPlayer.VideoDescription == null || madePlacehldr == null) 
            {
                return null;
            }
            addVideo.Size = madePlacehldr.Size;
            addVideo.TextureRenderer.VerticalAlignment = VAlignment.Center;
            addVideo.TextureRenderer.HorizontalAlignment = HAlignment.Center;
            addVideo.VideoPlayer.Started += () => addVideo.Visible = true;
            addVideo.VideoPlayer.Done += () => addVideo.Visible = false;
            madePlacehldr.AddChild(addVideo);
            return addVideo;
        }
        #endregion

        /// <summary>
        /// The stack video goes first, so clearing lines leaves no overlay behind.
        /// </summary>
        public override void ClearLines()
        {
            RemoveAdditionalVideo();
            base.ClearLines();
        }

        private void RemoveAdditionalVideo()
        {
            if (StackVideo != null && stackParent != null) {
                var stackVideo = StackVideo;
                // StackVideo is nulled before detaching, so later calls from the Done handler,
                // ClearLines or Dispose find nothing to remove.
                StackVideo = null;
                stackParent.RemoveChild(stackVideo);
                stackVideo.Clear();
            }
        }

        public override void Stop(SpinResult result, bool force)
        {
            var reelsCount = m_reelEngine.GetReelsCount();

            bool hasAnticipation = false;

            if (result != null)
            {
                var viewReels = result.viewReels;
                var icons = new int[IconsCount];

                // Update slot icons
                for (int reelIndex = 0; reelIndex < ReelsCount; ++reelIndex)
                {
                    var scene = m_reelsSceneObjects[reelIndex];

                    for (int i = 0; i < IconsCount; ++i)
                    {
                        // viewReels is indexed row first, so each reel's column is gathered row by
                        // row into icons before SetSpinResult.
                        var reel = viewReels[i];
                        icons[i] = reel[reelIndex];
                    }

                    scene.SetSpinResult(icons);
                }

                // Update anticipation
                foreach (var pair in m_anticipationMap)
                {
                    // The check does not depend on the pair, so every item gets the same verdict
                    // and the flags are recomputed once per item.
                    if (VerifyAnticipationResult(out anticipationFlags))
                    {
                        hasAnticipation = true;
                        var item = pair.Value;
                        item.SetCustomAnticipation();
                    }
                }
            }

            if (force)
            {
                m_reelEngine.ForceStop();
            }
            else
            {
                // A forced stop ignores anticipation; otherwise flags are passed only when reel 0
                // qualified, else null.
                m_reelEngine.Stop(hasAnticipation ? anticipationFlags : null);
            }
        }

        /// <summary>
        /// The flag depends only on reelIndex, so either every item plays on this reel or, when it
        /// is false, every item is stopped on it.
        /// </summary>
        protected override void UpdateAnticipationReel(int reelIndex)
        {
            // Update anticipation
            bool reset = false;
            foreach (var pair in m_anticipationMap)
            {
                if (anticipationFlags[reelIndex])
                {
                    var item = pair.Value;
                    item.Play(reelIndex, ReelsSceneObjects[reelIndex], 1);
                }
                else
                {
                    reset = true;
                }
            }
            if (reset)
            {
                foreach (var pair in m_anticipationMap)
                {
                    var item = pair.Value;
                    item.Stop(reelIndex, true);
                }
            }
        }

        /// <summary>
        /// A reel qualifies when each displayed icon equals its index plus 8 and every earlier reel
        /// qualified. Reel 0 all 8, reel 1 all 9 and reel 2 mixed give true, true, false, and false
        /// onward. The result is reel 0's flag.
        /// </summary>
        private bool VerifyAnticipationResult(out bool[] flags)
        {
            flags = new bool[m_reelsSceneObjects.Length];

            for (int i = 0; i < m_reelsSceneObjects.Length; ++i)
            {
                var reel = m_reelsSceneObjects[i];
                if (i > 0)
                {
                    flags[i] = reel.DisplayedIcons.All(di => di == i + 8) && flags[i - 1];
                }
                else
                {
                    flags[i] = reel.DisplayedIcons.All(di => di == i + 8);
                }
            }

            return flags[0];
        }

        /// <summary>
        /// Removes the stack video while the manager still exists, then disposes the manager
        /// received in the constructor and nulls the field, so a repeated Dispose skips it.
        /// </summary>
        public override void Dispose()
        {
            RemoveAdditionalVideo();
            if (m_slotContentManager != null) {
                m_slotContentManager.Dispose();
                m_slotContentManager = null;
            }
            base.Dispose();
        }

        /// <summary>
        /// Pauses or resumes only the current stack video.
        /// </summary>
        public void Pause(bool pause)
        {
            if (StackVideo != null) 
            {
                StackVideo.Pause(pause);
            }
        }
    }

    public class AdditinalVideoParams
    {
        public int reelId;
        public int iconsCount;
        public int iconId;
    }
}
