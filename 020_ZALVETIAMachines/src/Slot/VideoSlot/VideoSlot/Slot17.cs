/*
 * Declares Slot17, a line slot that only supplies the "slot/lines_config35.json" lines config, and
 * Slot19, a touchable slot with a scatter video sequence and a wolf icon transformation. For
 * Slot19, Init finds the "bgnight.sprite" object, which follows the free-spin background
 * visibility. StartScatterAnimation clears the per-scatter lists before the base class calls
 * BuildScatterAnimation for each scatter icon. Each of those calls adds a video, a hidden win
 * label and a delayed play sequence. ShowScatterResult then fills the labels from the server's
 * possible wins, dims the background, plays all sequences, and reports the summed win. ChangeIcons
 * separately returns a reel-by-reel sequence that turns displayed icons into icon 11.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.VideoSlot.VideoSlot;
using Evtero;
using Evtero.Components;
using Evtero.Content;
using Evtero.Scene.V1;
using Evtero.Scene.V2;
using MinigameEngine;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Ext;
using Evtero.Renderers;
using Evtero.Utils;
using Evtero.Video;
using Slots.Common;
using Slots.Common.Screen;
using Slots.Common.API;
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Slot.VideoSlot.VideoSlot
{
    using Slot = ZALVETIA.Machines.VideoSlot.VideoSlot.Slot;

    public class Slot17 : SlotCustomLines
	{
		public Slot17(SlotsGame game, IContentManager commonContentManager, IDispatcher dispatcher) : base(game, commonContentManager, "slot/lines_config35.json", dispatcher)
		{
		}
	}

    public class Slot19 : TouchableSlot
    {
        private ActionActivator m_actionActivator;
        private SceneObject m_container;
        private SceneObject m_background;
        /// <summary>
        /// One delayed video sequence per scatter icon, filled by BuildScatterAnimation and run
        /// together by ShowScatterResult.
        /// </summary>
        private readonly List<AbstractIntervalAction> m_seqAnimation = new List<AbstractIntervalAction>();
        /// <summary>
        /// Counts the scatter videos built so far. It serves as the key in m_addedVideos and as the
        /// multiplier for each video's start delay. It is reset only in ShowScatterResult.
        /// </summary>
        private int m_countVideos;
        /// <summary>
        /// Win labels in the order their scatter icons were built, matched by index to
        /// response.possibleWins.
        /// </summary>
        private readonly List<BitmapTextSceneObject> m_textValues = new List<BitmapTextSceneObject>();
        /// <summary>
        /// The background colour and draw order saved before dimming, so they can be restored when
        /// the scatter sequence ends.
        /// </summary>
        private Evtero.Color m_currentColor;
        private int m_bgCurrentDrawOrder;
        private const int m_IndexMoonWolf = 11;
        private SceneObject m_bgspins;

        public Slot19(SlotsGame game, IContentManager commonContentManager, IDispatcher dispatcher)
            : base(game, commonContentManager, dispatcher)
        {
        }

        public override void Init(string packageName, int gameSubTypeId)
        {
            base.Init(packageName, gameSubTypeId);

            // The night background stays hidden until FreeSpinsBgVisibility shows it together with
            // the base free-spin background.
            m_bgspins = Scene.FindById<SceneObject>("bgnight.sprite");
            m_bgspins.SetVisibility(false);
        }

        public override void FreeSpinsBgVisibility(bool visible)
        {
            base.FreeSpinsBgVisibility(visible);
            m_bgspins.SetVisibility(visible);
        }

        protected override bool IsNeedHideStartObjects()
        {
            return false;
        }

        protected override bool IsNeedSortResultWinLine()
        {
            return true;
        }

        public override void StartScatterAnimation(SpinResult spinResult, IScattterAction action)
        {
            // The three lists must be cleared before the base call, because it triggers
            // BuildScatterAnimation, which appends to them. Leftovers from an earlier round would
            // break the index match with possibleWins and clash with keys in m_addedVideos.
            m_textValues.Clear();
            m_addedVideos.Clear();
            m_seqAnimation.Clear();
            base.StartScatterAnimation(spinResult, action);

            OnSelectionScatterSlot(0);

            if (m_scatterAction.Line != null)
            {
                m_scatterAction.Line.IsVisible = false;
            }
        }

        protected override void BuildScatterAnimation(WinLineResult resultWinLine, int iconIndex, SlotsGame game, SceneObject components)
        {
            var icon = resultWinLine.icons[iconIndex];
            // Splits a flat icon index, counted row by row, into row and column. With five reels,
            // for example, icon 7 gives row 1 and column 2.
            var row = icon / Slot.ReelsCount;
            var col = icon % Slot.ReelsCount;
            var iconPlaceholder = GetIconPlaceholder(col, row);
            var transform = iconPlaceholder.TransformModel;
            // Computes the icon's centre as its top-left corner, found by taking position minus
            // origin, plus half its size. The video and the win label are both placed relative to
            // this point.
            var position = (Vector2D)transform.Position - new Vector2D(transform.Origin.X, transform.Origin.Y) + new Vector2D { X = iconPlaceholder.Size.Width / 2f, Y = iconPlaceholder.Size.Height / 2f };

            var video = new VideoSceneObject(m_game, m_scatterContentMngr, null);
            video.VideoName = Configuration.GetValue(ConfigurationSectionType.video, "scatter_video");
            video.Initialize();
            var videoDescription = video.VideoPlayer.VideoDescription;
            video.Size = new Size((int)videoDescription.FrameWidth, (int)videoDescription.FrameHeight);
            // Centres the video frame on the icon by shifting half a frame left and up, truncated
            // to whole pixels, then adds the second icon offset.
            video.TransformModel.Position = new Vector2D((int)(position.X - videoDescription.FrameWidth * 0.5f),
                (float)(int)(position.Y - videoDescription.FrameHeight * 0.5f)) + IconsOffsets[1];
            video.DrawOrder = int.MaxValue - 100;
            video.VideoPlayer.Loop = false;
            m_container = Scene.FindById<SceneObject>("container");
            m_container.AddChild(video);
            // Shows the first frame straight away, so the video covers the hidden reel icon while
            // it waits for its turn to play.
            video.VideoPlayer.PresentFrame(0);
            HideReelsSceneObject(col, row);
            m_addedVideos.Add(m_countVideos, video);
            m_scatterObjectsToHide.Add(video);

            var winText = new BitmapTextSceneObject(m_game, m_scatterContentMngr)
            {
                FontName = Configuration.GetValue(ConfigurationSectionType.video, "scatterSpinsFont")
            };
            winText.TransformModel.Position = position;
            winText.TextLineRenderer.HorizontalAlignment = HAlignment.CENTER;
            winText.TextLineRenderer.VerticalAlignment = VAlignment.Center;
            winText.DrawOrder = int.MaxValue;
            winText.Visible = false;
            m_container.AddChild(winText);
            m_textValues.Add(winText);
            m_scatterObjectsToHide.Add(winText);

            AbstractIntervalAction emptyAnimation = new EmptyIntervalAction();
            // Staggers playback: the video built in position n waits n × DRAWORDER_VIDEO ms, so
            // the first plays at once and the third waits twice that interval.
            emptyAnimation.DurationInMilliseconds = m_countVideos * DRAWORDER_VIDEO;
            var delayAction = emptyAnimation;
            var videoAction = new VideoAction(video.VideoPlayer);
            var videoSequence = new SequenceInterval(delayAction, videoAction);
            // The win amount appears only once this icon's video has finished.
            videoSequence.Done += () => winText.Visible = true;
            m_seqAnimation.Add(videoSequence);

            m_countVideos++;
        }

        public override void ShowScatterResult(ScatterMiniGameMessage response)
        {
            m_countVideos = 0;

            // When the scene cannot be changed safely, nothing plays and ScatterFinished is never
            // called. The counter is still reset, though.
            if (!IsSafeToChangeScene())
            {
                return;
            }

            long win = 0;
            // Assumes at least as many labels as possible wins, one per scatter icon built. A
            // longer list would index past m_textValues.
            for (var i = 0; i < response.possibleWins.Count; i++)
            {
                var wincaap = StringFormater.StringSeparatedByCommaFromNumber(response.possibleWins[i]);
                m_textValues[i].TextRenderer.Text = wincaap;
                m_textValues[i].TransformModel.Scale = GetScale(wincaap);
                win += response.possibleWins[i];
            }
            // Dims whichever machine frame is in use, the free-spin one while the night background
            // is active and the normal one otherwise. It is raised to draw order 900 and keeps its
            // RGB at alpha 220 of 255.
            string backgroundSprite = m_bgspins.Active ? "machinefree.sprite" : "machine.sprite";
            m_background = Scene.FindById<SceneObject>(backgroundSprite);
            m_bgCurrentDrawOrder =m_background.DrawOrder;
            m_background.DrawOrder = 900;
            m_currentColor = m_background.TransformModel.Color;
            m_background.TransformModel.Color = new Evtero.Color(m_currentColor.R, m_currentColor.G, m_currentColor.B, (byte)220);

            // All videos start together but are staggered by their own delays. The extra 2000 ms
            // holds the final labels on screen before the result is reported.
            var action = new SequenceInterval(
                new ParallelInterval(m_seqAnimation),
                new EmptyIntervalAction { DurationInMilliseconds = 2000 }
                );
            // Reports the total of every possible win, then restores the saved colour and draw
            // order of the dimmed background.
            action.Done += () =>
            {
                ScatterFinished(false, win, response);
                m_background.TransformModel.Color = m_currentColor;
                m_background.DrawOrder = m_bgCurrentDrawOrder;
            };

            m_actionActivator = new ActionActivator(m_game.FramePulse, action);
            m_actionActivator.Start();
        }

        /// <summary>
        /// Builds one step per reel, run one after another. Each step lasts exactly as long as the
        /// "anim" parallel action in the wolf animation scene.
        /// </summary>
        public AbstractIntervalAction ChangeIcons()
        {
            var actions = new List<AbstractIntervalAction>();
            var sceneBuilder = new Evtero.Scene.V2.Builders.V2.SceneBuilder(m_game, m_scatterContentMngr);
            var transformSceneResource = m_scatterContentMngr.Load<Evtero.Resource.Scene.V2.SceneResource>("slot/scatter/wolf_anim/scene.object");
            for (var j = 0; j < Slot.ReelsCount; j++)
            {
                var reel = ReelsSceneObjects[j];
                //first, take the transformation animation for current col
                var components = sceneBuilder.BuildSceneObject<SceneObject>("root", transformSceneResource);
                var animTransform = components.CollectParallelAction("anim");
                var delay = new EmptyIntervalAction { DurationInMilliseconds = animTransform.DurationInMilliseconds };
                components.Dispose();

                var monsterIconTransform = delay;
                // When a reel's step starts, each displayed icon receives its own fresh copy of
                // the animation scene, with the icon-11 sprite sheet placed in "wolf_placeholder".
                // The placeholder's draw order is set two below the night background's.
                monsterIconTransform.Beginning += () =>
                {
                    for (var i = 0; i < reel.DisplayedIcons.Count; i++)
                    {
                        // These handlers fire later from the action, so they stop if the scene has
                        // gone away in the meantime.
                        if (Scene == null)
                        {
                            break;
                        }

                        var iconTransformsceneObject = sceneBuilder.BuildSceneObject<SceneObject>("root", transformSceneResource);
                        var iconplaceholderTranform = iconTransformsceneObject.FindById<SceneObject>("wolf_placeholder");
                        var spriteWolf = new SpriteSceneObject(m_game, m_scatterContentMngr);
                        spriteWolf.SpriteRenderer.SpriteFrameSheet = m_icons[m_IndexMoonWolf].SpriteFrameSheet;
                        iconplaceholderTranform.AddChild(spriteWolf);

                        // The fixed id lets the Done handler find this object again and dispose of
                        // it.
                        iconTransformsceneObject.Id = "wolfTranform";
                        reel.GetIconPlaceholder(i).DrawOrder = m_bgspins.DrawOrder - 2;
                        reel.GetIconPlaceholder(i).AddChild(iconTransformsceneObject);
                    }
                };

                monsterIconTransform.Done += () =>
                {
                    if (Scene == null)
                    {
                        return;
                    }

                    // When the step ends, the reel's icons are swapped to icon 11 before the
                    // temporary animation objects are removed and disposed.
                    reel.ReplaceInjectionsIcons(m_IndexMoonWolf);
                    for (var i = 0; i < reel.DisplayedIcons.Count; i++)
                    {
                        var iconTransformSceneObjectTransform = reel.GetIconPlaceholder(i).FindById<SceneObject>("wolfTranform");
                        reel.GetIconPlaceholder(i).RemoveChild(iconTransformSceneObjectTransform, ComponentRemoveMode.Dispose);
                    }
                };

                actions.Add(monsterIconTransform);
            }

            return new SequenceInterval(actions);
        }

        public override bool IsFreeSpinWinLine(SpinResult spinResult, WinLineResult resultWinLine)
        {
            return false;
        }
    }
}
