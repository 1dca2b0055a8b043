/*
 * Plays one video per scatter icon after a scatter win and reports its progress through two
 * events. StartScatterAnimation resets the per-round state, hides the win line and marks every
 * scatter cell visible on it. BuildScatterAnimation runs per scatter icon: it centres a video over
 * the icon's placeholder and queues a staggered delay plus playback. ShowScatterResult must come
 * last: it runs all queued sequences together, settles the win and resets the video counter. Pause
 * freezes both the running sequence and every scatter video.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Slot.Common.SuperStack;
using ZALVETIA.Machines.VideoSlot.SuperStack;
using ZALVETIA.Machines.VideoSlot.VideoSlot;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Content;
using Evtero.Scene.V1;
using Evtero.Scene.V2;
using Evtero.Video;
using Slots.Common;
using Slots.Common.Screen;
using Slots.Common.API.Model.Machine;
using Slots.Common.Utils;
using System;

namespace ZALVETIA.Machines.Slot.VideoSlot.VideoSlot
{
    public class Slot23 : TouchableSlot
    {
        /// <summary>
        /// Index into IconsOffsets for the pixel offset added to each scatter video's position.
        /// </summary>
        public const int ScatterIconId = 13;

        /// <summary>
        /// Raised once per scatter video, when its stagger delay ends, so listeners hear it once
        /// for each scatter icon.
        /// </summary>
        public event Action ScatterAnimationStarted;

        public event Action ScatterAnimationFinished;

        /// <summary>
        /// Videos created for the current round; Pause walks this list, and it is emptied when a
        /// round starts and finishes.
        /// </summary>
        private readonly List<VideoSceneObject> m_scatterVideos = new List<VideoSceneObject>(4);

        private ActionActivator m_scatterActvtr;

        private List<AbstractIntervalAction> m_scatterAnimations;

        private SceneObject m_container;

        /// <summary>
        /// Number of videos built this round; it keys m_addedVideos and scales each video's start
        /// delay, and ShowScatterResult resets it to 0.
        /// </summary>
        private int m_videosCount;

        public Slot23(SlotsGame game, IContentManager commonContentManager, IDispatcher dispatcher)
            : base(game, commonContentManager, dispatcher)
        {
        }

        protected override bool IsNeedHideStartObjects()
        {
            return false;
        }

        protected override bool IsNeedSortResultWinLine()
        {
            return true;
        }

        public void Pause(bool pause)
        {
            if (m_scatterActvtr != null)
            {
                m_scatterActvtr.Pause = pause;
            }

            foreach (var scatterVideo in m_scatterVideos)
            {
                scatterVideo.VideoPlayer.Pause = pause;
            }
        }

        public override void StartScatterAnimation(SpinResult spinResult, IScattterAction action)
        {
            // BuildScatterAnimation appends to this list, so a fresh one must exist before the
            // base call.
            m_scatterAnimations = new List<AbstractIntervalAction>(5);
            m_scatterVideos.Clear();
            base.StartScatterAnimation(spinResult, action);

            OnSelectionScatterSlot(0);

            if (m_scatterAction.Line != null)
            {
                m_scatterAction.Line.IsVisible = false;

                foreach (var winLine in spinResult.winLines)
                {
                    if (!winLine.scatter)
                    {
                        continue;
                    }

                    foreach (var iconPos in winLine.icons)
                    {
                        // Positions count row by row, so with ReelsCount 5, position 7 is row 1,
                        // column 2.
                        var posY = iconPos / ReelsCount;
                        var posX = iconPos % ReelsCount;
                        m_scatterAction.Line.SetIconVisible(posX, posY, true);
                    }
                }
            }
        }

        protected override void BuildScatterAnimation(WinLineResult resultWinLine, int iconIndex, SlotsGame game, SceneObject components)
        {
            var iconPos = resultWinLine.icons[iconIndex];
            var slotPosY = iconPos / ReelsCount;
            var slotPosX = iconPos % ReelsCount;
            var slotPlaceholderObject = GetIconPlaceholder(slotPosX, slotPosY);
            // Position minus origin gives the top-left corner; adding half the size gives the
            // centre the video is aligned to.
            var placeHolderCenter = slotPlaceholderObject.TransformModel.Position
                                    - new Vector2D(slotPlaceholderObject.TransformModel.Origin.X, slotPlaceholderObject.TransformModel.Origin.Y)
                                    + new Vector2D(slotPlaceholderObject.Size.Width * 0.5f, slotPlaceholderObject.Size.Height * 0.5f);

            var videoObject = new VideoSceneObject(m_game, m_scatterContentMngr)
                              {
                                  VideoName = Configuration.GetValue(ConfigurationSectionType.MachineSpecific, "scatter_video")
                              };
            videoObject.Initialize();

            videoObject.VideoPlayer.Loop = false;
            videoObject.Initialize();

            var videoDescription = videoObject.VideoPlayer.VideoDescription;
            videoObject.Size = new Size((int)videoDescription.FrameWidth, (int)videoDescription.FrameHeight);
            // Half a frame is subtracted so the frame's centre lands on the placeholder centre,
            // then the scatter icon's offset is added.
            videoObject.TransformModel.Position =
                new Vector2D((int)(placeHolderCenter.X - (float)videoDescription.FrameWidth * 0.5f), (int)(placeHolderCenter.Y - (float)videoDescription.FrameHeight * 0.5f))
                + IconsOffsets[ScatterIconId];
            // Draws the video above the reels and other scene content.
            videoObject.DrawOrder = int.MaxValue - 100;

            m_container = Scene.FindById<SceneObject>("container");
            m_container.AddChild(videoObject);

            // Shows the first frame at once, so the video covers its cell before playback starts.
            videoObject.VideoPlayer.PresentFrame(0);

            // m_videosCount is the key, so it must be reset between rounds or the next round
            // reuses an existing key.
            m_addedVideos.Add(m_videosCount, videoObject);
            m_scatterObjectsToHide.Add(videoObject);

            m_scatterVideos.Add(videoObject);
            // The first video waits 0 ms, the second 1200 ms and the third 2400 ms, so the videos
            // start one after another even though they run in parallel.
            var delay = new EmptyIntervalAction(0) //Начало воспроизведения видео со всех барабанов
                        {
                            DurationInMilliseconds = 1200 * m_videosCount,
                        }; 

            delay.Done += () =>
                          {
                              if (!IsSafeToChangeScene())
                              {
                                  return;
                              }

                              if (ScatterAnimationStarted != null)
                              {
                                  ScatterAnimationStarted.Invoke();
                              }
                          };

            AbstractIntervalAction action = new VideoAction(videoObject.VideoPlayer);
            // When playback starts, the static icon for this cell is hidden on the win line so the
            // video replaces it.
            action.Beginning += () =>
                                {
                                    if (!IsSafeToChangeScene())
                                    {
                                        return;
                                    }

                                    m_scatterAction.Line.SetIconVisible(slotPosX, slotPosY, false);
                                };
            action.Done += () =>
                           {
                               if (!IsSafeToChangeScene())
                               {
                                   return;
                               }

                               if (ScatterAnimationFinished != null)
                               {
                                   ScatterAnimationFinished.Invoke();
                               }
                           };

            // Each video becomes its own delay-then-play sequence, so the parallel run in
            // ShowScatterResult keeps the stagger.
            m_scatterAnimations.Add(new SequenceInterval(delay, action));
            m_videosCount++;
        }

        public override void ShowScatterResult(ScatterMiniGameMessage response)
        {
            // The counter is reset before the safety check, so a skipped result still starts the
            // next round at key 0.
            m_videosCount = 0;

            if (!IsSafeToChangeScene())
            {
                return;
            }

            // Waits 1500 ms, then runs every queued sequence at once; the whole action ends when
            // the longest staggered video finishes.
            var action = new SequenceInterval(new EmptyIntervalAction(0) { DurationInMilliseconds = 1500 },
                                              new ParallelInterval(m_scatterAnimations));

            // The total win is summed now, so the callback reports the amounts in this response.
            var win = response.possibleWins.Sum();
            action.Done += () =>
                           {
                               ScatterFinished(false, win, response);
                               m_scatterVideos.Clear();
                           };

            // The activator advances the action on each frame pulse and is kept so Pause can stop
            // it.
            m_scatterActvtr = new ActionActivator(m_game.FramePulse, action);
            m_scatterActvtr.Start();
        }

        protected override void ScatterFinished(bool wonBonusGame, long totalWin, ScatterMiniGameMessage response)
        {
            base.ScatterFinished(wonBonusGame, totalWin, response);
            // The video list is emptied after the base finishes the round, so a later Pause
            // doesn't touch this round's videos.
            m_scatterVideos.Clear();
        }
    }
}
