/*
 * Runs the first round of a door-picking bonus. Create builds the round scene with fifteen door
 * buttons, a pinkometer video and a ladder of value labels, then either queues an intro video or
 * keeps a saved response to replay. Start initialises the scene, starts the intro and replays any
 * saved picks. A tapped door raises ItemSelected, and the caller passes the server response to
 * ShowResult. ShowResult plays a win or lose character video on that door, then either advances
 * the pinkometer and label highlight or flies a fail mark into the next X slot. AnimationFinished
 * is raised once the pending reveals end, and Destroy stops the tracked actions and frees the
 * sound and the scene.
 */
using ZALVETIA.Machines.Minigame.MiniGame;
using ZALVETIA.Machines.Minigame.MiniGame14.MiniGame;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Sound;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Content;
using Evtero.Events;
using Evtero.Graphics;
using Evtero.Graphics.Effects;
using Evtero.Resource.Scene.V1;
using Evtero.Scene.V1;
using Evtero.Scene.V1.Builders.V1;
using Evtero.Scene.V1.Widgets;
using Evtero.Scene.V2;
using Evtero.Utils;
using Evtero.Video;
using ReelsEngine;
using ReelsEngine.BaseGame.SlotBehavior.Actions;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Helpers;
using Slots.Common.Machines;
using System;
using System.Collections.Generic;
using XLog;

namespace ZALVETIA.Machines.Minigame.MiniGame14
{
    // ReSharper disable once InconsistentNaming
    public class SubGame1 : ISubGame14
    {
        /// <summary>
        /// Clip names picked by GetVideoId: indexes 0 to 2 are used only for winning doors and 3 to
        /// 6 only for losing doors. The index also selects the pic placeholder inside the door and
        /// the suffix of the item_lose sound.
        /// </summary>
        private readonly string[] m_videos = {
            "panther_win_2.bik",
            "panther_win_3.bik",
            "panther_win_1.bik",
            "white_man.bik",
            "red_man.bik",
            "blue_man.bik",
            "detective.bik",
        };

        /// <summary>
        /// Frame of pinkometer.bik at which playback stops for each division; SetPinkometer uses
        /// entry n for division n, and division 10 or higher runs to the clip's last frame.
        /// </summary>
        private readonly int[] PinkometerFrames = { 0, 15, 31, 47, 62, 79, 95, 110, 128, 143 };

        const string Path = "bonus/subgame1/round/";
        const string VideosPath = "bonus/subgame1/round/videos/";

        private SceneObject m_scene;

        private BonusLevelResponse m_restoreResponse;

        private ISoundManager m_soundManager;

        private StackedButton[] m_buttons;

        private SceneObject[] m_doorPlaceholders;

        private Random m_randomVideo;

        private VideoSceneObject m_startVideo;

        private VideoSceneObject m_pinkometer;
        /// <summary>
        /// Frame that OnPinkometrFrameChanged compares against to stop the meter.
        /// </summary>
        private int m_pinkometerTargetFrame;
        /// <summary>
        /// Running total of won values, set during the restore replay and then increased by each
        /// live win.
        /// </summary>
        private int m_pinkometerCurrDivision;

        /// <summary>
        /// Number of failed picks so far; it chooses the x{n} and xvideo{n} placeholders, so the
        /// first fail fills slot 1 and the second fills slot 2.
        /// </summary>
        private int m_failsCount;

        /// <summary>
        /// Count of live reveals still pending; FireAnimationStarted raises it and
        /// FireAnimationFinished lowers it.
        /// </summary>
        private int m_animationsCount;

        private ActionBuilder m_actionBuilder;
        private Animation m_dimCharacterAnimation;
        private Animation m_dimDoorAnimation;

        /// <summary>
        /// Every action activator started here is kept so Destroy can stop them.
        /// </summary>
        private List<ActionActivator> m_actvtrs;

        /// <summary>
        /// Video index whose item_lose sound was last started, so the next reveal can stop it.
        /// </summary>
        private int m_previosVideoId;

        /// <summary>
        /// Label id formats: each slot number yields a highlighted "selected" label and a plain
        /// label, and ChangeTextColor swaps which of the pair is shown.
        /// </summary>
        private const string TEXT_WIN_SELECTED = @"win{0}selected.text";
        private const string TEXT_SELECTED = @"win{0}.text";

        private IContentManager m_contentManager;

        private static readonly Logger Log = LogManager.Default.GetLogger(nameof(SubGame1));

        public event Action<int> ItemSelected;

        public event Action<bool> ControlsEnabled;

        public event Action AnimationFinished;

        const int DoorsCount = 15;

        public SceneObject Scene
        {
            get { return m_scene; }
        }

        /// <summary>
        /// Builds everything before Start: it loads the round and door scene resources, creates the
        /// sound manager, doors, pinkometer and labels, and decides between playing the intro and
        /// replaying saved picks. response.values must hold at least eleven entries, one per label
        /// slot.
        /// </summary>
        public void Create(SlotsGame game, IContentManager contentManager, BonusLevelResponse response, MinigameStartParams startParams, SceneObject rootScene)
        {
            var values = response.values;

            m_contentManager = contentManager;

            m_randomVideo = new Random();
            m_actvtrs = new List<ActionActivator>(5);

            var sceneResource = contentManager.Load<SceneResource>(Path + @"scene.object");
            var doorResource = contentManager.Load<SceneResource>(Path + @"door/scene.object");

            var sceneBuilder = new SceneBuilder();

            m_scene = sceneBuilder.BuildScene(game, contentManager, sceneResource);

            m_soundManager = null;
            m_soundManager = BaseSoundManager.Manager(game, StateType.BonusClassic, new PackageInfo("game14_common.zip", "bonus/round1"));

            m_buttons = new StackedButton[DoorsCount];
            m_doorPlaceholders = new SceneObject[DoorsCount];

            for (int i = 0; i < DoorsCount; i++)
            {
                var placeholder = m_scene.FindById<SceneObject>(string.Format(@"door{0}.placeholder", i + 1));
                m_doorPlaceholders[i] = placeholder;

                var door = sceneBuilder.BuildScene(game, contentManager, doorResource);
                placeholder.AddChild(door);

                var button = door.FindById<StackedButton>(@"door.button");
                m_buttons[i] = button;
                // Copy of the loop index so each button callback captures its own door number
                // instead of the shared loop variable, which would read 15 for every door once the
                // loop ends.
                var curr = i;
                Utils.BuildButton(button, () => OnItemSelected(curr));
            }


            // The meter is a non-looping video whose FrameChanged handler stops it at
            // m_pinkometerTargetFrame, so each start plays it only up to the next division.
            m_pinkometer = new VideoSceneObject(game, contentManager, null);
            m_pinkometer.VideoName = VideosPath + @"pinkometer.bik";
            m_pinkometer.Initialize();
            m_pinkometer.VideoPlayer.Loop = false;
            m_pinkometer.VideoPlayer.FrameChanged += OnPinkometrFrameChanged;

            m_scene.FindById<SceneObject>(@"pinkometer.placeholder").AddChild(m_pinkometer);

            // Fills label slots 1 to 11 with values[0] to values[10]. Slot 1 keeps only its
            // highlighted label visible and every other slot keeps only its plain label, so the
            // highlight starts at the bottom of the ladder.
            for (int i = 0; i <= PinkometerFrames.Length; i++)
            {
                var selectedText = m_scene.FindById<BitmapTextSceneObject>(string.Format(TEXT_SELECTED, i + 1));
                selectedText.TextRenderer.Text = "" + values[i];

                var winSelectedText = m_scene.FindById<BitmapTextSceneObject>(string.Format(TEXT_WIN_SELECTED, i + 1));
                winSelectedText.TextRenderer.Text = "" + values[i];

                (i <= 0 ? selectedText : winSelectedText).SetVisibility(false);
            }

            // The intro is prepared for a fresh round and also for a restored round with no
            // recorded picks; a restored round that has picks skips it and replays them instead.
            if (!startParams.IsRestored || (startParams.IsRestored && (response.icons == null || response.icons.Count <= 0)))
            {
                var videoBig = MiniGamePlugin.CreateFullScreenVideo(VideosPath + @"intro.bik", game, contentManager);
                if (Utils.IsIPad)
                {
                    // On iPad the video is shifted right by the coordinate system's left edge.
                    videoBig.TransformModel.Position = new Vector2D(videoBig.TransformModel.Position.X + Utils.CoordinateSystem.Left, videoBig.TransformModel.Position.Y);
                }

                // The start_bonus sound lasts while the intro plays; Stopped and Done each replace
                // it with looping background music.
                videoBig.VideoPlayer.Started += () => { m_soundManager.Play(@"start_bonus"); };
                videoBig.VideoPlayer.Stopped += () =>
                {
                    m_soundManager.Stop(@"start_bonus");
                    m_soundManager.Play(@"bg_music", true);
                };
                videoBig.VideoPlayer.Done += () =>
                {
                    videoBig.SetVisibility(false);
                    ControlsEnabled(true);

                    m_soundManager.Stop(@"start_bonus");
                    m_soundManager.Play(@"bg_music", true);
                };
                Utils.BuildButton(videoBig, null, false);
                // Touching the intro finishes it early and enables the controls without waiting
                // for Done.
                videoBig.TouchEvent += (o, e) =>
                {
                    videoBig.VideoPlayer.Finish();
                    ControlsEnabled(true);
                };
                // Offsets the origin by the root scene position so the full-screen video lines up
                // with the rest of the minigame.
                videoBig.TransformModel.Origin = videoBig.TransformModel.Origin + rootScene.TransformModel.Position;
                m_startVideo = videoBig;
            }

            // Only a restore with recorded picks keeps the response for Start to replay, and music
            // starts at once because no intro will run.
            if (startParams.IsRestored && (response.icons != null && response.icons.Count > 0))
            {
                m_restoreResponse = response;
                m_soundManager.Play(@"bg_music", true);
            }
        }

        /// <summary>
        /// Must follow Create. The intro reference is cleared after the intro starts, so
        /// GetStartVideo returns null from then on.
        /// </summary>
        public void Start()
        {
            m_scene.Initialize();
            m_pinkometer.VideoPlayer.PresentFrame(0);
            if (m_startVideo != null)
            {
                m_startVideo.VideoPlayer.Start(0);
                m_startVideo = null;
            }

            if (m_restoreResponse != null)
            {
                RestoreResults();
            }
        }

        /// <summary>
        /// The door is locked at once so it can't be picked twice while the server answers;
        /// ShowResult unlocks it again if the server chose a different door.
        /// </summary>
        private void OnItemSelected(int index)
        {
            Log.Debug("SubGame1.OnItemSelected: " + index);
            m_buttons[index].IsTouchable = false;
            ItemSelected(index);
        }

        public string GetContentPath()
        {
            return Path;
        }

        /// <summary>
        /// Replays saved picks after a restore. icons holds door indexes in pick order, and
        /// additionalIcons, matched by index, holds the value won, where zero or less means a fail.
        /// Each pick becomes a sequence delayed by its index in seconds, so three picks start their
        /// reveals at 0, 1 and 2 seconds and run in parallel.
        /// </summary>
        private void RestoreResults()
        {
            List<long> icons = m_restoreResponse.icons;
            if (icons == null)
            {
                return;
            }

            List<int> additionalIcons = m_restoreResponse.additionalIcons;

            var putCount = 0;

            // The scene gets one zero-time update before the reveal videos are added to it.
            m_scene.Update(GameTime.Zero);

            var actions = new List<AbstractIntervalAction>(icons.Count);
            for (var i = 0; i < icons.Count; i++)
            {
                var id = (int)icons[i];
                m_buttons[id].IsTouchable = false;

                var success = additionalIcons[i] > 0;

                var seq = new List<AbstractIntervalAction>(2);
                if (i > 0)
                {
                    seq.Add(new EmptyIntervalAction
                    {
                        DurationInMilliseconds = i * 1000
                    });
                }

                var video = this.ShowResult(id, success, false, false);
                var videoAction = new VideoAction(video.VideoPlayer);
                seq.Add(videoAction);

                // Each win moves the meter to the cumulative total when its video starts. Example:
                // wins of 1 and 2 set divisions 1 and 3 and call ChangeTextColor with 2 and 5.
                if (success)
                {
                    var value = additionalIcons[i];
                    putCount += value;
                    var pinkometerPositionLoc = putCount;

                    video.VideoPlayer.Started += () =>
                    {
                        if (m_scene != null)
                        {
                            m_pinkometerCurrDivision = pinkometerPositionLoc;
                            SetPinkometer(pinkometerPositionLoc);
                            ChangeTextColor(pinkometerPositionLoc + value);
                        }
                    };
                }
                else
                {
                    // Fails advance m_failsCount in pick order so each replayed X lands in its own
                    // slot. PlayFail is not auto-started here, so it runs in the sequence after
                    // the video and leaves the animation counter alone.
                    m_failsCount++;
                    AbstractIntervalAction fail = this.PlayFail(id, m_failsCount, false, false);
                    seq.Add(fail);
                }

                actions.Add(new SequenceInterval(seq));
            }

            // Doors not yet picked stay locked during the replay and are unlocked together when
            // all sequences finish; the m_scene check skips this if Destroy has already run.
            var unselected = new List<int>(m_buttons.Length - icons.Count);
            for (int i = 0; i < m_buttons.Length; i++)
            {
                Button btn = m_buttons[i];
                if (btn.IsTouchable)
                {
                    unselected.Add(i);
                    btn.IsTouchable = false;
                }
            }

            var parallelInterval = new ParallelInterval(actions);
            parallelInterval.Done += () =>
            {
                if (m_scene != null)
                {
                    foreach (int id in unselected)
                    {
                        m_buttons[id].IsTouchable = true;
                    }
                }
            };

            // The activator drives the replay from the game's frame pulse and is tracked so
            // Destroy can stop it.
            var aa = new ActionActivator(m_scene.Game.FramePulse, parallelInterval);
            m_actvtrs.Add(aa);
            aa.Start();

            m_restoreResponse = null;
        }

        /// <summary>
        /// Places a reveal clip on one door and returns it unstarted, or returns null if the door
        /// button is already hidden. On success a purple door sprite is added behind the door.
        /// silent hides the button and number at once and shows the clip's last frame instead of
        /// waiting for playback; darken also runs the dim tweens on the clip and the purple sprite.
        /// </summary>
        private VideoSceneObject ShowResult(int doorId, bool success, bool silent, bool darken)
        {
            Game game = m_scene.Game;
            IContentManager contentManager = m_contentManager;

            //Get scene and placeholders
            var placeholder = m_doorPlaceholders[doorId];
            var button = m_buttons[doorId];

            if (button.Visible == false)
            {
                return null;
            }

            //Pick a random video
            int videoId = GetVideoId(success);

            var number = m_scene.FindById<SceneObject>(string.Format(@"door{0}.textsprite", doorId + 1));

            //Create and add win door
            var windoor = placeholder.FindById<SceneObject>(string.Format(@"pic{0}.placeholder", videoId + 1));
            SpriteSceneObject win = null;
            if (success)
            {
                win = new SpriteSceneObject(game, contentManager);
                win.SpriteName = Path + @"_i_doorpurple.spr";
                win.DrawOrder = -1;
                placeholder.AddChild(win);
            }

            //Create and add video
            var video = new VideoSceneObject(game, contentManager);
            video.VideoName = VideosPath + m_videos[videoId];
            video.RenderStates.Effect = new Mask(game.RenderSupport);
            video.Initialize();
            windoor.AddChild(video);

            //Subscribe to events
            video.VideoPlayer.Loop = false;
            if (!silent)
            {
                video.VideoPlayer.Started += () =>
                {
                    button.SetVisibility(false);
                    number.SetVisibility(false);

                    // The ternary binds looser than the concatenation, so a fail stops item_lose
                    // plus the previous video index and plays item_lose plus the new one, while a
                    // win uses item_win with no suffix.
                    m_soundManager.Stop(success ? "item_win" : "item_lose" + m_previosVideoId);
                    m_soundManager.Play(success ? "item_win" : "item_lose" + videoId);
                    m_previosVideoId = videoId;
                };
            }
            else
            {
                button.SetVisibility(false);
                number.SetVisibility(false);
                video.VideoPlayer.PresentFrame((int)video.VideoPlayer.VideoDescription.TotalFrames - 1);
            }

            //Play some cool animation
            if (darken)
            {
                // The tweens and builder are loaded on first use and reused for later darkened
                // doors.
                if (m_dimCharacterAnimation == null)
                {
                    m_dimCharacterAnimation = contentManager.Load<Animation[]>(Path + @"dim_character.tween")[0];
                    m_dimDoorAnimation = contentManager.Load<Animation[]>(Path + @"dim_door.tween")[0];
                    m_actionBuilder = new ActionBuilder();
                }

                AbstractIntervalAction animAction = Utils.BuildAction(video, m_dimCharacterAnimation, m_actionBuilder, game);
                if (win != null)
                {
                    animAction = new ParallelInterval(animAction, Utils.BuildAction(win, m_dimDoorAnimation, m_actionBuilder, game));
                }

                var actvtr = new ActionActivator(game.FramePulse, animAction);
                m_actvtrs.Add(actvtr);
                actvtr.Start();
            }

            return video;
        }

        /// <summary>
        /// Shows the server's result for a live pick and counts one pending animation. A win
        /// advances the meter one second after its video starts. A fail plays the fail mark once
        /// the video is done; when zIcons is present, it then reveals all remaining doors silently
        /// and darkened. Both paths end in FireAnimationFinished.
        /// </summary>
        public void ShowResult(BonusLevelResponse response, int localSelection)
        {
            FireAnimationStarted();

            int selectionId = response.userSelection;
            List<int> values = response.values;
            // The server's userSelection is the door shown; if it differs from the tapped door,
            // the tapped one is unlocked again.
            if (selectionId != localSelection)
            {
                m_buttons[localSelection].IsTouchable = true;
            }

            // Only values[0] is read here, and zero means a fail.
            var value = values[0];
            var success = value != 0;
            var showAll = response.zIcons != null;

            if (!success)
            {
                m_failsCount++;
            }
            // Copied so the closure uses this pick's fail number even if another fail changes the
            // field first.
            int failsCount = m_failsCount;

            var video = ShowResult(selectionId, success, false, false);

            if (success)
            {
                // Example: a current division of 2 and a value of 1 give division 3, a meter stop
                // at frame 47, and ChangeTextColor(4).
                video.VideoPlayer.Started += () =>
                {
                    Utils.BuildDelayedAction(() =>
                    {
                        if (m_scene != null)
                        {
                            m_pinkometerCurrDivision += value;
                            SetPinkometer(m_pinkometerCurrDivision);
                            ChangeTextColor(m_pinkometerCurrDivision + value);
                            FireAnimationFinished();
                        }
                    }, 1000, m_scene.Game.Platform.GameThreadEnvironment.SynchronizationContext);
                };
            }
            else
            {
                video.VideoPlayer.Done += () =>
                {
                    AbstractIntervalAction fail = this.PlayFail(selectionId, failsCount, false);
                    if (showAll)
                    {
                        fail.Done += () =>
                        {
                            foreach (Icon icon in response.zIcons)
                            {
                                ShowResult(icon.position, icon.value > 0, true, true);
                            }
                        };
                    }
                };
            }

            video.VideoPlayer.Start(0);
        }

        /// <summary>
        /// Moves the highlight from slot value-1 to slot value: the selected label of value-1 and
        /// the plain label of value are hidden, and their counterparts are shown. value must be at
        /// least 2 and name an existing slot, since each FindById result is used directly.
        /// </summary>
        private void ChangeTextColor(int value)
        {
            m_scene.FindById<BitmapTextSceneObject>(string.Format(TEXT_WIN_SELECTED, value - 1)).SetVisibility(false);
            m_scene.FindById<BitmapTextSceneObject>(string.Format(TEXT_WIN_SELECTED, value)).SetVisibility(true);

            m_scene.FindById<BitmapTextSceneObject>(string.Format(TEXT_SELECTED, value)).SetVisibility(false);
            m_scene.FindById<BitmapTextSceneObject>(string.Format(TEXT_SELECTED, value - 1)).SetVisibility(true);
        }

        /// <summary>
        /// Stops the meter once playback reaches or passes the target, so it rests on the
        /// division's frame.
        /// </summary>
        private void OnPinkometrFrameChanged(VideoFrame frame)
        {
            if (frame.FrameNumber >= m_pinkometerTargetFrame)
            {
                m_pinkometer.VideoPlayer.Stop();
            }
        }

        /// <summary>
        /// Builds a new popup scene whose looping man and panther videos are already playing, and
        /// swaps the background music for a looping general_win sound.
        /// </summary>
        public SceneObject GetWinningPopup()
        {
            Game game = m_scene.Game;
            IContentManager contentManager = m_contentManager;

            var scene = new SceneBuilder().BuildScene(game, contentManager, contentManager.Load<SceneResource>(@"bonus/popups/scene.object"));

            var man = new VideoSceneObject(game, contentManager);
            man.VideoName = VideosPath + @"win_popup_man.bik";
            man.Initialize();
            man.VideoPlayer.Loop = true;
            scene.FindById<SceneObject>(@"man1.placeholder").AddChild(man);

            var pan = new VideoSceneObject(game, contentManager);
            pan.VideoName = VideosPath + @"win_popup_panther.bik";
            pan.Initialize();
            pan.VideoPlayer.Loop = true;
            scene.FindById<SceneObject>(@"panther1.placeholder").AddChild(pan);

            man.VideoPlayer.Start(0);
            pan.VideoPlayer.Start(0);

            m_soundManager.Stop(@"bg_music");
            m_soundManager.Play(@"general_win", true);

            return scene;
        }

        public VideoSceneObject GetStartVideo()
        {
            return m_startVideo;
        }

        /// <summary>
        /// Milliseconds, giving 3000.
        /// </summary>
        public double GetWinningPopupDelay()
        {
            return 1000 * 3.0;
        }

        private void FireAnimationStarted()
        {
            m_animationsCount++;
        }

        /// <summary>
        /// AnimationFinished is raised whenever the count drops to zero or below, so a finish
        /// without a matching start still raises it.
        /// </summary>
        private void FireAnimationFinished()
        {
            m_animationsCount--;
            if (m_animationsCount <= 0)
            {
                AnimationFinished();
            }
        }

        /// <summary>
        /// Random.Next excludes its upper bound, so wins get 0 to 2 and fails get 3 to 6.
        /// </summary>
        private int GetVideoId(bool success)
        {
            return !success ? m_randomVideo.Next(3, m_videos.Length) : m_randomVideo.Next(0, 3);
        }

        /// <summary>
        /// Builds the animation that carries a fail from a door to X slot failId; silent adds the X
        /// sprite at once and returns null. Otherwise fail_show.bik plays at the door centre and
        /// fail_spin.bik follows. The clip then moves to the slot and shrinks to a tenth over 1200
        /// ms, and fail_end.bik plays at full size before the X sprite replaces it. With autoStart
        /// the action runs here and lowers the animation count at the end; without it the caller
        /// must run the returned action.
        /// </summary>
        private AbstractIntervalAction PlayFail(int selectionId, int failId, bool silent, bool autoStart = true)
        {
            var x = m_scene.FindById<SceneObject>(string.Format(@"x{0}.placeholder", failId));
            SpriteSceneObject xr = new SpriteSceneObject(m_scene.Game, m_contentManager);
            xr.SpriteName = Path + @"_i_x1.spr";

            if (silent)
            {
                x.AddChild(xr);
                return null;
            }

            var container = m_scene.FindById<SceneObject>(@"container");
            var doorPlaceholder = m_doorPlaceholders[selectionId];
            var doorPlaceholder1 = doorPlaceholder.FindById<SceneObject>(@"x.placeholder");
            var failPlaceholder = m_scene.FindById<SceneObject>(string.Format(@"xvideo{0}.placeholder", failId));

            var video = new VideoSceneObject(m_scene.Game, m_contentManager);
            video.VideoName = VideosPath + @"fail_show.bik";
            video.Initialize();
            video.VideoPlayer.Loop = false;

            // Door centre in scene coordinates: half the x.placeholder size plus the positions of
            // that placeholder, its door placeholder and the container, since the clip is added to
            // the root scene.
            var start = new Vector2D(doorPlaceholder1.Size.Width / 2, doorPlaceholder1.Size.Height / 2) + doorPlaceholder.TransformModel.Position + doorPlaceholder1.TransformModel.Position + container.TransformModel.Position;
            var end = new Vector2D(failPlaceholder.Size.Width / 2, failPlaceholder.Size.Height / 2);

            m_scene.AddChild(video);

            var videoShow = new VideoAction(video.VideoPlayer);
            videoShow.Beginning += () =>
            {
                video.TransformModel.Position = start;
                // The origin is set to the slot's half size, the same offset added to the end
                // point of the move.
                video.TransformModel.Origin = end;
            };
            // The clip is swapped to fail_spin.bik inside the lambda that builds this step, so the
            // same player is reused after fail_show.bik.
            var fvs = new LazyAction(() =>
            {
                video.Deinitialize();
                video.VideoName = VideosPath + @"fail_spin.bik";
                video.Initialize();
                video.VideoPlayer.Loop = false;

                return new VideoAction(video.VideoPlayer);
            });

            var moveAnim = new InterpolateIntervalAction<Vector2D>().WithParameters(1200, start, failPlaceholder.TransformModel.Position + end + container.TransformModel.Position, Vector2D.LinearInterpolation);
            var scaleAnim = new InterpolateIntervalAction<float>().WithParameters(1200, 1, 0.1f, MathHelper.LinearInterpolation);
            moveAnim.ValueChange += v => { video.TransformModel.Position = v; };
            scaleAnim.ValueChange += v => { video.TransformModel.Scale = new Vector2D(v, v); };

            // Scale is reset to 1 before fail_end.bik loads, undoing the shrink.
            var vf = new LazyAction(() =>
               {
                   video.TransformModel.Scale = Vector2D.One;
                   video.Deinitialize();
                   video.VideoName = VideosPath + @"fail_end.bik";
                   video.Initialize();
                   video.VideoPlayer.Loop = false;

                   return new VideoAction(video.VideoPlayer);
               });
            // The clip is removed and disposed only after the X mark is placed in its slot.
            vf.Done += () =>
            {
                x.AddChild(xr);
                m_scene.RemoveChild(video, ComponentRemoveMode.Layered);
                video.Dispose();

                if (autoStart)
                {
                    FireAnimationFinished();
                }
            };

            var action = new SequenceInterval(videoShow, fvs, new ParallelInterval(moveAnim, scaleAnim), vf);

            if (autoStart)
            {
                var aa = new ActionActivator(m_scene.Game.FramePulse, action);
                m_actvtrs.Add(aa);
                aa.Start();
            }

            return action;
        }

        /// <summary>
        /// Example: division 3 sets the target to frame 47 and plays on from the current frame, or
        /// from frame 0 if no frame has been shown yet.
        /// </summary>
        private void SetPinkometer(int division)
        {
            m_pinkometerTargetFrame = division < PinkometerFrames.Length ? PinkometerFrames[division] : (int)m_pinkometer.VideoPlayer.VideoDescription.TotalFrames;
            m_pinkometer.VideoPlayer.Start(m_pinkometer.VideoPlayer.CurrentFrame?.FrameNumber ?? 0);
        }

        /// <summary>
        /// Stops all tracked activators, then disposes the sound and the scene. m_scene becomes
        /// null, which the pending callbacks check before touching the scene.
        /// </summary>
        public void Destroy()
        {
            if (m_actvtrs != null)
            {
                foreach (var actvtr in m_actvtrs)
                {
                    actvtr.Stop();
                }
                m_actvtrs = null;
            }

            if (m_soundManager != null)
            {
                m_soundManager.Dispose();
                m_soundManager = null;
            }

            m_scene.Dispose();
            m_scene = null;
        }
    }
}
