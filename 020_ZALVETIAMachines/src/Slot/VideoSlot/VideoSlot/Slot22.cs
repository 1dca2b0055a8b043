/*
 * Plays scatter wins as a timed chain of videos and counters. StartScatterAnimation resets the
 * per-round lists and marks the scatter icons on the scatter line. BuildScatterAnimation, run per
 * scatter icon, adds a one-shot video, a looped video and a hidden win text, and appends a delay
 * and a video action. ShowScatterResult fills the texts with the possible wins, closes the chain
 * with a 2500 ms wait, runs it on the frame pulse and reports the total. Scene-changing handlers
 * return early when IsSafeToChangeScene is false.
 */
using System;
using System.Collections.Generic;
using Slots.Common.API.Model.Machine;
using ZALVETIA.Machines.VideoSlot.VideoSlot;
using Slots.Common;
using Slots.Common.Screen;
using Evtero;
using Evtero.Actions.Interval;
using Evtero.Actions;
using Evtero.Components;
using Evtero.Renderers;
using Evtero.Scene.V1;
using Evtero.Scene.V2;
using Evtero.Content;
using Evtero.Utils;
using Evtero.Video;
using XLog;

namespace ZALVETIA.Machines.Slot.VideoSlot.VideoSlot
{
	public class Slot22 : TouchableSlot
	{
        #region const
        /// <summary>
        /// Public scatter icon id; BuildScatterAnimation uses the literal offset index 5, the same
        /// value.
        /// </summary>
        public const int ScatterIconId = 5;
        #endregion

        #region events
        public event Action ScatterAnimationStarted;
        public event Action ScatterAnimationFinished;
        #endregion
        #region fields
        /// <summary>
        /// Both videos of each scatter icon, so Pause reaches every player; cleared when a round
        /// starts and when the chain ends.
        /// </summary>
        private readonly List<VideoSceneObject> m_scatterVideos = new List<VideoSceneObject>(4);
        /// <summary>
        /// One win text per built scatter icon in build order; ShowScatterResult fills entry i with
        /// possible win i.
        /// </summary>
        private readonly List<BitmapTextSceneObject> m_textValues = new List<BitmapTextSceneObject>();
        private ActionActivator m_scatterActvtr;
        /// <summary>
        /// Two actions per scatter icon plus a final wait; created in StartScatterAnimation, which
        /// has to run before building or showing results.
        /// </summary>
        private List<AbstractIntervalAction> m_scatterAnimations;
        private SceneObject m_container;
        /// <summary>
        /// Key into m_addedVideos, counting built icons; reset to 0 in ShowScatterResult.
        /// </summary>
        private int m_countVideos;
        #endregion
        public Slot22(SlotsGame game, IContentManager commonContentManager, IDispatcher dispatcher) : base(game, commonContentManager, dispatcher)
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
        #region Pause
        /// <summary>
        /// Pauses or resumes the running chain and all scatter players together.
        /// </summary>
        public void Pause(bool pause)
        {
            if (m_scatterActvtr != null)
            {
                m_scatterActvtr.Pause = pause;
            }
            foreach (var video in m_scatterVideos)
            {
                video.VideoPlayer.Pause = pause;
            }
        }
        #endregion
        #region Scatter Animation

        public override void StartScatterAnimation(SpinResult spinResult, IScattterAction action)
        {
            // Lists are reset before the base call, so anything BuildScatterAnimation appends this
            // round starts from empty.
            m_textValues.Clear();
            m_scatterAnimations = new List<AbstractIntervalAction>(8);
            m_scatterVideos.Clear();
            base.StartScatterAnimation(spinResult, action);
            OnSelectionScatterSlot(0);
            if (m_scatterAction.Line != null)
            {
                // The line itself is hidden while each scatter icon on it is shown.
                m_scatterAction.Line.IsVisible = false;
                //в winOfScatter хранятся позиции иконок скаттера для линейного выигрыша
                foreach (WinLineResult line in spinResult.winLines)
                {
                    if (line.scatter)
                    {
                        foreach (int winOfScatter in line.icons)
                        {
                            // Positions are row-major: with 5 reels, position 7 is row 1, reel 2.
                            int iconRow = winOfScatter / Slot22.ReelsCount;
                            int iconReel = winOfScatter % Slot22.ReelsCount;
                            m_scatterAction.Line.SetIconVisible(iconReel, iconRow, true);
                        }
                    }
                }
            }
        }

        protected override void BuildScatterAnimation(WinLineResult resultWinLine, int iconIndex, SlotsGame game, SceneObject components)
        {
            // Request position

            int iconIndexInReel = resultWinLine.icons[iconIndex];
            int slotPosY = iconIndexInReel / Slot22.ReelsCount;
            int slotPosX = iconIndexInReel % Slot22.ReelsCount;
            SceneObject madePlacehldr = GetIconPlaceholder(slotPosX, slotPosY);
            // Cell center from the placeholder's top-left plus half its size; both videos and the
            // text are centered on it.
            Vector2D videoPos = (madePlacehldr.TransformModel.Position - new Vector2D(madePlacehldr.TransformModel.Origin.X, madePlacehldr.TransformModel.Origin.Y)) + new Vector2D(madePlacehldr.Size.Width * 0.5f, madePlacehldr.Size.Height * 0.5f);

            // Add scatter to animation
            VideoSceneObject videoScatter = new VideoSceneObject(m_game, m_scatterContentMngr);
            videoScatter.VideoName = Configuration.GetValue(ConfigurationSectionType.CommonGame, "scatter_video");
            videoScatter.Initialize();
            videoScatter.VideoPlayer.Loop = false;

            VideoSceneObject videoScatterLooped = new VideoSceneObject(m_game, m_scatterContentMngr);
            videoScatterLooped.VideoName = Configuration.GetValue(ConfigurationSectionType.CommonGame, "scatter_video_looped");
            videoScatterLooped.Initialize();
            videoScatterLooped.VideoPlayer.Loop = true;

            var videoDescription = videoScatter.VideoPlayer.VideoDescription;
            videoScatter.Size = new Size((int)videoDescription.FrameWidth, (int)videoDescription.FrameHeight);
            // Half the frame size centers the video on the cell, truncated to whole pixels and
            // shifted by the scatter offset; its draw order sits just under the text's
            // int.MaxValue.
            videoScatter.TransformModel.Position = new Vector2D((int)(videoPos.X - videoDescription.FrameWidth * 0.5f), (int)(videoPos.Y - videoDescription.FrameHeight * 0.5f)) + IconsOffsets[5];
            videoScatter.DrawOrder = int.MaxValue - 100;


            videoScatterLooped.Size = videoScatter.Size;
            videoScatterLooped.TransformModel.Position = videoScatter.TransformModel.Position;
            videoScatterLooped.DrawOrder = videoScatter.DrawOrder;
            // Add to container
            m_container = Scene.FindById<SceneObject>("container");
            m_container.AddChild(videoScatter);
            // Frame 0 is put on screen so the image shows during the delay before playback.
            videoScatter.VideoPlayer.PresentFrame(0);
            m_addedVideos.Add(m_countVideos,videoScatter);
            // The looped video is not attached yet; it is listed for hiding and swapped in when
            // the one-shot ends.
            m_scatterObjectsToHide.Add(videoScatterLooped);
            m_scatterVideos.Add(videoScatter);
            m_scatterVideos.Add(videoScatterLooped);

            // Create text of winning
            var winText = new BitmapTextSceneObject(m_game, m_scatterContentMngr);
            winText.FontName = Configuration.GetValue(ConfigurationSectionType.CommonGame, "scatterSpinsFont");
            winText.TransformModel.Position = videoPos;

            winText.TextLineRenderer.HorizontalAlignment = HAlignment.Center;
            winText.TextLineRenderer.VerticalAlignment = VAlignment.Center;
            winText.DrawOrder = int.MaxValue;
            winText.Visible = false;
            m_container.AddChild(winText);
            m_textValues.Add(winText);
            m_scatterObjectsToHide.Add(winText);

            // Create animation action
			// During showing scatter's animation we need to switch off the reels with number iconIndex
            EmptyIntervalAction scatterActionBeforeAnimation = new EmptyIntervalAction(1100);
            scatterActionBeforeAnimation.Beginning += () =>
            {
                if (!IsSafeToChangeScene())
                {
                    return;
                }

                if (ScatterAnimationStarted != null)
                    ScatterAnimationStarted();
            };
            AbstractIntervalAction slotPartAnimation = new VideoAction(videoScatter.VideoPlayer);
            slotPartAnimation.Beginning += () =>
            {
                if (!IsSafeToChangeScene())
                {
                    return;
                }

                HideReelsSceneObject(slotPosX, slotPosY);
            };

            // After animation we need to change main video to looped, which will be played continuously to the end of exposure of spins
            slotPartAnimation.Done += () =>
            {
                if (!IsSafeToChangeScene())
                {
                    return;
                }

                // The one-shot is disposed, the loop restarts at frame 0 and the win text appears
                // with it.
                m_container.RemoveChild(videoScatter, ComponentRemoveMode.Dispose);
                m_container.AddChild(videoScatterLooped);
                videoScatterLooped.VideoPlayer.Start(0);
                winText.Visible = true;

                if (ScatterAnimationFinished != null)
                {
                    ScatterAnimationFinished();
                }
            };

            m_scatterAnimations.Add(scatterActionBeforeAnimation);
            m_scatterAnimations.Add(slotPartAnimation);
            m_countVideos++;
        }

        public override void ShowScatterResult(ScatterMiniGameMessage response)
        {
            // The counter is reset before the safety check, so keys restart at 0 even when this
            // call returns early.
            m_countVideos = 0;
            if (!IsSafeToChangeScene())
            {
                return;
            }
            //добавляем анимацию обозначающую начало фриспинов
            m_scatterAnimations.Add(new EmptyIntervalAction(0) { DurationInMilliseconds = 2500 });
            AbstractIntervalAction actionSeq = new SequenceInterval(m_scatterAnimations);
            // Set result
            long win = 0;
            // Needs at least as many texts as possible wins. Possible wins 1500 and 250 fill texts
            // 0 and 1 and make win 1750.
            for (int i = 0; i < response.possibleWins.Count; i++)
            {
                string strWin = StringFormater.StringSeparatedByCommaFromNumber(response.possibleWins[i]);
                m_textValues[i].TextRenderer.Text = strWin;
                m_textValues[i].TransformModel.Scale = GetScale(strWin);
                win += response.possibleWins[i];
            }

            // After the whole chain, the summed win is reported and the video list is cleared so
            // Pause no longer touches those players.
            actionSeq.Done += () => 
            {
                ScatterFinished(false, win, response);
                m_scatterVideos.Clear();
            };

            // The activator advances the sequence on the game's frame pulse and is kept for Pause.
            m_scatterActvtr = new ActionActivator(m_game.FramePulse, actionSeq);
            m_scatterActvtr.Start();
        }
        #endregion
	}
}
