/*
 * Runs a five-round pick game in which each round offers five fence buttons. Create builds the
 * shared scene, sound manager, panther videos and eye sprites, and either prepares an intro video
 * or keeps a restored reply. Start then plays the intro or goes straight to PlayRound. PlayRound
 * loads each round's scene into a placeholder and plays the panther entrance. A fence tap raises
 * ItemSelected and runs a walk-and-paint sequence. The server reply arrives through ShowResult,
 * and the result is shown only once both m_fencePainted and m_walkedBack are set, whichever comes
 * last. A positive value reveals every slot and schedules the next round; zero plays the fail and
 * run-away animations.
 */
using ReelsEngine;
using ReelsEngine.BaseGame.SlotBehavior.Actions;
using Evtero;
using Evtero.Actions;
using Evtero.Components;
using Evtero.Content;
using Evtero.Events;
using Evtero.Resource.Scene.V1;
using Evtero.Scene.V1.Widgets;
using Evtero.Scene.V1.Builders.V1;
using Evtero.Scene.V2;
using ReelsEngine.V2ToV3Migration;
using Evtero.V1;
using Slots.Common.API.Model.Machine;
using Slots.Common.Helpers;
using System;
using System.Collections.Generic;
using Slots.Common;
using Slots.Common.Machines;
using Slots.Common.Utils;
using Evtero.Scene.V1;
using Evtero.Actions.Interval;
using Evtero.Input;
using Evtero.Scene.V3;
using ZALVETIA.Machines;
using ZALVETIA.Machines.Sound;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Content;
using ZALVETIA.Machines.Minigame.MiniGame;

namespace ZALVETIA.Machines.Minigame.MiniGame14
{
    public class SubGame2 : MiniGame.ISubGame14
    {
        /// <summary>
        /// Content folders. RoundMask takes a one-based round number, so round index 0 loads
        /// "bonus/subgame2/round1/".
        /// </summary>
        private const string Path = "bonus/subgame2/common/";
        private const string RoundMask = "bonus/subgame2/round{0}/";
        private const string VideosPath = "bonus/subgame2/common/videos/";

        /// <summary>
        /// Both counts are five; the loops over rounds and over buttons in PlayRound rely on that.
        /// </summary>
        private const int RoundsCount = 5;
        private const int ButtonsCount = 5;

        /// <summary>
        /// Formatted with the one-based round and then the one-based button. For round index 0 and
        /// button index 2, string.Format gives "botton13.button".
        /// </summary>
        private const string ButtonMask = "botton{0}{1}.button";
        private const string ButtonPlaceholderMask = "botton{0}{1}.placeholder";

        /// <summary>
        /// The collect, icon text and eye ids take the one-based slot index only, so the same
        /// objects are reused in every round.
        /// </summary>
        private const string CollectMask = "collect{0}.textsprite";
        private const string CollectSelectedMask = "collectselected{0}.textsprite";

        private const string TEXT_MASK = "icon{0}.text";
        private const string TEXT_SELECTED_MASK = "icon{0}selected.text";

        private const string EyeMask = "eye{0}.placeholder";

        /// <summary>
        /// ItemSelected carries the zero-based fence index and is raised before any animation
        /// starts. AnimationFinished is raised at the end of ShowAllResults.
        /// </summary>
        public event Action<int> ItemSelected;
        public event Action AnimationFinished;

        private SceneObject m_scene;   
        /// <summary>
        /// Reply for the current round. PlayRound clears it, so a null value means the reply has
        /// not arrived yet.
        /// </summary>
        private BonusLevelResponse m_result;
        private VideoSceneObject m_panther;
        private VideoSceneObject m_pantherStart;
        /// <summary>
        /// Idle panther position taken in Create and restored at every round, because PlayFail
        /// moves the panther off screen.
        /// </summary>
        private Vector2D m_pantherStartPosition;
        private VideoSceneObject m_fail;
        private SpriteSceneObject[] m_eyes;
        /// <summary>
        /// Drives the button highlight (blinking video or tween set) until the first press or
        /// selection; null once stopped.
        /// </summary>
        private ActionActivator m_btnsHighlightActvtr;
        private readonly ActionBuilder m_actionBuilder = new ActionBuilder();
        /// <summary>
        /// Invoked without a null check in Create and EnableControls, so a handler must be attached
        /// before Create runs.
        /// </summary>
        public event Action<bool> ControlsEnabled;
        private Animation m_highlightAnimation;
        private VideoSceneObject m_startVideo;
        private ISoundManager m_soundManager;
        /// <summary>
        /// m_fencePainted and m_walkedBack gate ShowResultInternal; both are reset per round and
        /// set by the end callbacks of the paint and walk-back steps.
        /// </summary>
        private bool m_fencePainted;
        /// <summary>
        /// True while a WalkPanthera sequence is between its start and its post-wait step, so
        /// OnRoundStarted does not replace the running panther video.
        /// </summary>
        private bool m_pantherWalking;
        private bool m_walkedBack;
        /// <summary>
        /// Reply kept when the game is restored after at least one choice. OnRoundStarted consumes
        /// it, and its presence also turns off idle looping.
        /// </summary>
        private BonusLevelResponse m_recoveryResponse;
        private VideoSceneObject m_videoBlinking;
        /// <summary>
        /// Ids toggled per round in PlayRound, each formatted with a one-based index.
        /// </summary>
        private readonly string[] Masks = new[] { TEXT_MASK, TEXT_SELECTED_MASK, "round{0}.textsprite" };

        /// <summary>
        /// Every action started through RunAction is kept here so that PlayRound and Destroy can
        /// stop them.
        /// </summary>
        private List<ActionActivator> m_activators = new List<ActionActivator>();
        private int m_currentRound;
        private IContentManager m_roundContentManager;
        private SceneObject m_roundScene;
        private IContentManager m_contentManager;

        private readonly List<VideoSceneObject> m_videos = new List<VideoSceneObject>();

        public SceneObject Scene
        {
            get { return m_scene; }
        }

        public void Create(SlotsGame game, IContentManager contentManager, BonusLevelResponse response, MinigameStartParams startParams, SceneObject rootScene)
        {
            // Number of choices already made picks the starting round index; for example, two
            // stored userChoices start at index 2.
            m_currentRound = response.userChoices == null ? 0 : response.userChoices.Count;
            m_contentManager = contentManager;

            var sceneResource = contentManager.Load<SceneResource>(Path + "scene.object");
            m_scene = new SceneBuilder().BuildScene(game, contentManager, sceneResource);

            m_soundManager = BaseSoundManager.Manager(game, StateType.Bonus, new PackageInfo("game14_common.zip", "bonus/round2"));

            m_panther = m_scene.FindById<VideoSceneObject>("panther_idle.video");
            // Saved before any animation moves the panther.
            m_pantherStartPosition = m_panther.TransformModel.Position;

            // Entrance video played at the start of every round; it is created without a name and
            // loaded through SetAnimation.
            m_pantherStart = new VideoSceneObject(m_scene.Game, contentManager, null);
            m_scene.FindById<SceneObject>("panteraidle.placeholder").AddChild(m_pantherStart);
            SetAnimation(m_pantherStart, Path + "videos/panther_start.bik", false);

            // Fail video is only attached to a slot placeholder by PlayFail and is detached again
            // in PlayRound.
            m_fail = new VideoSceneObject(m_scene.Game, contentManager, null);
            m_fail.VideoName = Path + "videos/white_man.bik";
            m_fail.Initialize();
            m_fail.VideoPlayer.Loop = false;

            // One eye sprite per slot, added to a slot by ShowAllResults and removed again in
            // PlayRound.
            m_eyes = new SpriteSceneObject[5];
            for (int i = 0; i < 5; ++i)
            {
                var eye = new SpriteSceneObject(m_scene.Game, contentManager);
                eye.SpriteName = Path + "_i_eye.spr";
                m_eyes[i] = eye;
            }

            // Only the first animation in the tween file is used for the button highlight.
            m_highlightAnimation = contentManager.Load<Animation[]>(Path + "highlight_selections.tween")[0];

            // Controls stay off until PlayRound enables them.
            ControlsEnabled.Invoke(false);

            // Intro plays for a fresh start, or for a restore where no choice was made yet;
            // otherwise the reply is kept for recovery.
            if (!startParams.IsRestored || (startParams.IsRestored && m_currentRound == 0))
            {
                var videoBig = MiniGamePlugin.CreateFullScreenVideo(Path + "videos/intro.bik", game, contentManager);
                // On iPad the intro is shifted by the left edge of the coordinate system.
                if (Shared.Utils.IsIPad)
                    videoBig.TransformModel.Position = new Vector2D(videoBig.TransformModel.Position.X + Shared.Utils.CoordinateSystem.Left, videoBig.TransformModel.Position.Y);
                videoBig.VideoPlayer.Started += () => m_soundManager.Play("start_bonus", false);
                // Both Stopped and Done switch from the intro sound to looping background music,
                // so a skipped intro still ends up with music.
                videoBig.VideoPlayer.Stopped += () => { m_soundManager.Stop("start_bonus"); m_soundManager.Play("bg_music", true); };
                videoBig.VideoPlayer.Done += () =>
                {
                    Shared.Utils.SetVisibility(videoBig, false);
                    m_soundManager.Stop("start_bonus"); m_soundManager.Play("bg_music", true);
                };

                // The video is turned into a button so that a tap finishes it through Finish,
                // which leads on to Done and the first round.
                Shared.Utils.BuildButton(videoBig, null, false);
                videoBig.TouchEvent += (o,e) => videoBig.VideoPlayer.Finish();
                // Origin is shifted by the root scene position so that the full-screen video lines
                // up when the minigame is nested.
                videoBig.TransformModel.Origin += rootScene.TransformModel.Position;
                m_startVideo = videoBig;
            }
            else
            {
                m_recoveryResponse = response;
            }

            // Shows the total from the reply at once, including for restored games.
            SetTotalWin((int) response.amount);
        }

        public void Start()
        {
            // The intro's Done handler from Create hides it and starts the music; this extra
            // handler then opens the round. GetStartVideo returns null afterwards.
            if (m_startVideo != null)
            {
                m_startVideo.VideoPlayer.Start(0);
                m_startVideo.VideoPlayer.Done += () => PlayRound(m_currentRound);
                m_startVideo = null;
            }
            else if (m_recoveryResponse != null)
            {
                // Recovery replays the round of the last stored choice; with two choices that is
                // round index 1. Controls are switched off again because PlayRound enabled them.
                PlayRound(m_currentRound - 1);
                EnableControls(false);
                m_soundManager.Play("bg_music", true);
            }
            else
            {
                PlayRound(m_currentRound);
            }
        }

        public string GetContentPath()
        {
            return Path;
        }

        /// <summary>
        /// Reloads a video object with a new file: the old player is released, the new one is set
        /// up, and the object is resized to the frame size when a description exists.
        /// </summary>
        private bool SetAnimation(VideoSceneObject video, string anim, bool loop)
        {
            video.Deinitialize();
            video.VideoName = anim;
            video.VideoPlayer?.Dispose();
            video.Initialize();
            video.VideoPlayer.Loop = loop;
            if (video.VideoPlayer.VideoDescription != null)
            {
                video.Size = new Size((int) video.VideoPlayer.VideoDescription.FrameWidth, (int) video.VideoPlayer.VideoDescription.FrameHeight);
            }
            bool notNull = m_panther.VideoPlayer.VideoDescription != null;
            return notNull;
        }

        /// <summary>
        /// Reveals every slot except the chosen one. values is indexed by zero-based slot and must
        /// hold at least ButtonsCount entries.
        /// </summary>
        private void ShowAllResults(int selectionId, List<long> values)
        {
            if (m_scene == null)
                return;

            for (int i = 0; i < ButtonsCount; ++i)
            {
                if (i == selectionId)
                    continue;

                // Всем другим покажем результаты
                var btnById = m_scene.FindById<StackedButton>(string.Format(ButtonMask, m_currentRound + 1, i + 1));
                // Подсветка должна быть выключена
                // (иначе она отображается в момент показа результатов)
                btnById.Layout.CurrentState = (int) AbstractButtonExtension.States.Pressed;

                // A positive value shows a coin count; zero or less shows the collect sprite and
                // places that slot's eye sprite.
                int value = (int) values[i];
                if (value > 0)
                {
                    // Показываем текст с количеством монет
                    var text = m_scene.FindById<BitmapTextSceneObject>(string.Format(TEXT_MASK, i + 1));
                    text.Visible = true;
                    text.TextRenderer.Text = value.ToString();
                }
                else
                {
                    // Показываем сбор фекалий
                    m_scene.FindById<SceneObject>(string.Format(CollectMask, i + 1)).Visible = true;

                    var eyeContainer = m_scene.FindById<SceneObject>(string.Format(EyeMask, i + 1));
                    var eye = m_eyes[i];
                    eyeContainer.AddChild(eye);
                }
            }
            // Raised for both the win path and the fail path, after the other slots are revealed.
            AnimationFinished.Invoke();
        }

        /// <summary>
        /// Runs an action on the game's frame pulse and records the activator so that it can be
        /// stopped on round change or destroy.
        /// </summary>
        private void RunAction(AbstractAction action)
        {
            var activator = new ActionActivator(m_scene.Game.FramePulse, action);
            m_activators.Add(activator);
            activator.Start();
        }

        /// <summary>
        /// Called from ShowResult, OnFencePainted and OnWalkedBack, and does nothing before
        /// painting ends. The selected text appears once painting is done; the full reveal waits
        /// for the walk-back too.
        /// </summary>
        private void ShowResultInternal(BonusLevelResponse response)
        {
            if (m_scene == null || !m_fencePainted)
                return;

            var localSelection = response.userSelection;
            var values = response.icons;

            // Clamps an out-of-range selection to the last slot; selection 7 with five icons
            // becomes 4.
            if (localSelection >= values.Count)
                localSelection = values.Count - 1;

            // A pending recovery reply is treated as a win here, so recovery never takes the fail
            // path.
            var hasFekal = m_recoveryResponse != null || (int) values[localSelection] > 0;

            if (hasFekal)
            {
                // Выбранная клетка
                var text = m_scene.FindById<BitmapTextSceneObject>(string.Format(TEXT_SELECTED_MASK, localSelection + 1));
                text.Visible = true;
                text.TextRenderer.Text = StringFormater.StringSeparatedByCommaFromNumber((int) values[localSelection]);
            }

            if (m_walkedBack)
            {
                if (hasFekal)
                {
                    ShowAllResults(localSelection, values);

                    // Rounds with index 0 to 3 move on after 2000 ms; the last round (index 4)
                    // stops after the reveal.
                    if (m_currentRound < RoundsCount - 1)
                    {
                        var emptyInterval = new EmptyIntervalAction(0);
                        emptyInterval.DurationInMilliseconds = 2000;
                        emptyInterval.Done += () => PlayRound(m_currentRound + 1);

                        RunAction(emptyInterval);
                    }
                }
                else
                {
                    PlayFail(localSelection);
                }
            }

            // The total is refreshed even before the walk-back, because this runs on every call
            // that passes the first guard.
            SetTotalWin((int) response.amount);
        }

        public void ShowResult(BonusLevelResponse response, int localSelection)
        {
            // Stored first so that OnFencePainted and OnWalkedBack can use it when they finish
            // later.
            m_result = response;
            ShowResultInternal(response);

            // A reply that arrives after the painting plays the result sound here.
            if (m_scene != null && m_fencePainted)
                m_soundManager.Play(response.levelAmount != 0 ? "item_win" : "item_lose", false);
        }

        /// <summary>
        /// Run when the fail run-away ends; reveals the other slots from the stored reply.
        /// </summary>
        private void OnRunnedOut()
        {
            ShowAllResults(m_result.userSelection, m_result.icons);
        }

        /// <summary>
        /// Fail sequence: the fail video plays at the slot while the collectselected sprite appears
        /// after 2500 ms; once both finish, the panther runs off mirrored for 2000 ms and
        /// OnRunnedOut reveals the rest.
        /// </summary>
        private void PlayFail(int fence)
        {
            if (m_scene == null)
                return;

            // Placeholder id is built from the one-based slot, for example "3eye.placeholder" for
            // index 2.
            var fekal = m_scene.FindById<SceneObject>(string.Format("{0}eye.placeholder", fence + 1));
            fekal.AddChild(m_fail);

            m_fail.VideoPlayer.Start(0);
            var failAction = new VideoAction(m_fail.VideoPlayer);

            var delayedAction = new EmptyIntervalAction(0);
            delayedAction.DurationInMilliseconds = 2500;
            delayedAction.Done += () => Shared.Utils.SetVisibility(m_scene.FindById<SceneObject>(string.Format(CollectSelectedMask, fence + 1)), true);

            var panther = m_panther;
            var runAway = new LazyAction(() =>
            {
                SetAnimation(panther, VideosPath + "panther_run.bik", true);
                // Setting the origin to the width with an x scale of -1 mirrors the panther in
                // place so that it faces left; Done puts both back.
                panther.TransformModel.Origin = new Vector2D(m_panther.Size.Width, 0);
                panther.TransformModel.Scale = new Vector2D(-1, 1);
                return new VideoAction(panther.VideoPlayer);
            });
            runAway.Done += () =>
            {
                panther.TransformModel.Origin = Vector2D.Zero;
                panther.TransformModel.Scale = Vector2D.One;
            };

            var bg = m_scene.FindById<SceneObject>("bg.sprite");

            // Moves left by the background width over 2000 ms; a start x of 300 with a 1024 wide
            // background ends at -724.
            var moveAction = new InterpolateIntervalAction<Vector2D>().WithParameters(
                2000f, panther.TransformModel.Position, panther.TransformModel.Position - new Vector2D(bg.Size.Width, 0),
                Vector2D.LinearInterpolation);
            moveAction.ValueChange += v => panther.TransformModel.Position = v;

            var mergedAction = new TimedIntervalAction(new ParallelInterval(runAway, moveAction), 2000);
            mergedAction.Done += OnRunnedOut;

            var combinedAction = new SequenceInterval(new ParallelInterval(failAction, delayedAction), mergedAction);

            RunAction(combinedAction);
        }

        /// <summary>
        /// Sets touchability on the buttons of the current round scene, so m_roundScene must
        /// already be built.
        /// </summary>
        private void EnableControls(bool enable)
        {
            for (int i = 0; i < ButtonsCount; i++)
            {
                m_roundScene.FindById<SceneObject>(string.Format(ButtonMask, m_currentRound + 1, i + 1)).IsTouchable = enable;
            }
            ControlsEnabled.Invoke(enable);
        }

        /// <summary>
        /// Builds a separate popup scene with two looping videos and switches from background music
        /// to looping win music. It returns null after Destroy.
        /// </summary>
        public SceneObject GetWinningPopup()
        {
            if (m_scene == null)
                return null;

            var game = m_scene.Game;
            var cm = m_contentManager;

            var winningScene = new SceneBuilder().BuildScene(game, cm, cm.Load<SceneResource>("bonus/popups/scene.object"));

            var man = new VideoSceneObject(game, cm, null);
            man.VideoName = VideosPath + "win_popup_man.bik";
            man.Initialize();
            man.VideoPlayer.Loop = true;

            var panther = new VideoSceneObject(game, cm, null);
            panther.VideoName = VideosPath + "win_popup_panther.bik";
            panther.Initialize();
            panther.VideoPlayer.Loop = true;

            winningScene.FindById<SceneObject>("man2.placeholder").AddChild(man);
            winningScene.FindById<SceneObject>("panther2.placeholder").AddChild(panther);

            man.VideoPlayer.Start(0);
            panther.VideoPlayer.Start(0);

            m_soundManager.Stop("bg_music");
            m_soundManager.Play("general_win", true);

            return winningScene;
        }

        public VideoSceneObject GetStartVideo()
        {
            return m_startVideo;
        }

        /// <summary>
        /// Runs before each round: stops pending actions, releases the previous round's content and
        /// scene, then loads the new round under "scene.placeholder".
        /// </summary>
        private void PlayRound(int round)
        {
            // Stopping first keeps a delayed PlayRound or reveal from the old round from firing
            // after the switch.
            foreach (var activator in m_activators)
            {
                activator.Stop();
            }
            m_activators.Clear();

            //очищаем сцену и ресурсы предыдущего раунда
            if (m_roundContentManager != null)
                m_roundContentManager.Dispose();

            if (m_roundScene != null)
                m_roundScene.RemoveFromParentAndDispose();

            m_currentRound = round;
            var platform = m_scene;
            var game = platform.Game;
            // Round assets go through their own content manager so that disposing it frees just
            // that round's resources.
            m_roundContentManager = CompositeContentManager.Build(game, m_contentManager, "game14", true);
            var path = string.Format(RoundMask, round + 1);
            var sceneResource = m_roundContentManager.Load<SceneResource>(path + "scene.object");
            m_roundScene = new SceneBuilder().BuildScene(game, m_roundContentManager, sceneResource);

            platform.FindById<SceneObject>("scene.placeholder").AddChild(m_roundScene);

            // Reset before anything can finish, so that callbacks from the new round start from a
            // clean gate.
            m_fencePainted = false;
            m_walkedBack = false;
            m_result = null;

            // Shows the Masks ids only for the current round index. The later loop hides the icon
            // texts again, so of these only the current round{n}.textsprite stays visible.
            for (int i = 0; i < RoundsCount; i++)
            {
                var visible = round == i;
                foreach (var mask in Masks)
                {
                    platform.FindById<SceneObject>(string.Format(mask, i + 1)).Visible = visible;
                }
            }

            var actions = new List<AbstractIntervalAction>(5);
            // When the common scene has a blinking video it drives the highlight; otherwise a
            // tween is built for each button.
            m_videoBlinking = m_scene.FindById<VideoSceneObject>("blinking.video");
            for (int i = 0; i < RoundsCount; i++)
            {
                var fence = m_roundScene.FindById<AbstractButton>(string.Format(ButtonMask, round + 1, i + 1));
                // Copied because the lambda would otherwise capture the shared loop variable and
                // see its final value.
                var index = i;
                fence.Up += (button, t1, t2) => OnFenceSelected(index);

                // Pressing any button ends the highlight at once, before the release triggers the
                // selection.
                fence.StateChanged += (button, down) => { if (down && m_btnsHighlightActvtr != null) StopBlinkingAnimation(); };

                if (m_videoBlinking == null)
                {
                    // The pressed-and-enabled layer is used as the highlight; its colour is saved
                    // and restored, and it is hidden again unless the button is held down.
                    var statePressed = ((StackedButton) (object) fence).Layout.GetComponent((int) (AbstractButtonExtension.States.Pressed | AbstractButtonExtension.States.Enable));
                    var colorOld = statePressed.TransformModel.Color.Argb;
                    var action = m_actionBuilder.BuildAction(statePressed, m_highlightAnimation);
                    action.Beginning += () => Shared.Utils.SetVisibility(statePressed, true);
                    action.Done += () =>
                    {
                        statePressed.TransformModel.Color = new Color(colorOld);
                        if (statePressed.Visible && !fence.Down)
                            statePressed.Visible = false;
                    };

                    actions.Add(action);
                }


                // Clears result markers from the previous round, because these objects are shared
                // by all rounds.
                platform.FindById<SceneObject>(string.Format(CollectMask, i + 1)).Visible = false;
                platform.FindById<SceneObject>(string.Format(CollectSelectedMask, i + 1)).Visible = false;
                platform.FindById<SceneObject>(string.Format(TEXT_MASK, i + 1)).Visible = false;
                platform.FindById<SceneObject>(string.Format(TEXT_SELECTED_MASK, i + 1)).Visible = false;
            }

            if (m_videoBlinking != null)
            {
                // Blinking plays three times rather than looping.
                m_videoBlinking.VideoPlayer.Loop = false;
                m_btnsHighlightActvtr = new ActionActivator(game.FramePulse,
                    new RepeatInterval(new VideoAction(m_videoBlinking.VideoPlayer), 3));
            }
            else
            {
                m_btnsHighlightActvtr = new ActionActivator(game.FramePulse, new ParallelInterval(actions));
            }

            // The entrance video is shown while the idle panther is hidden; OnRoundStarted swaps
            // them back.
            m_pantherStart.Visible = true;
            m_panther.Visible = false;

            EnableControls(true);

            var pantherStartAction = new VideoAction(m_pantherStart.VideoPlayer);
            pantherStartAction.Done += OnRoundStarted;

            // Undoes any move or mirroring left by PlayFail or an interrupted walk-back.
            m_panther.TransformModel.Position = m_pantherStartPosition;
            m_panther.TransformModel.Origin = Vector2D.Zero;
            m_panther.TransformModel.Scale = Vector2D.One;

            // The fail video and the eyes are detached with Pop so that they can be reattached in
            // later rounds.
            if (m_fail.Parent != null)
                m_fail.Parent.RemoveChild(m_fail, ComponentRemoveMode.Pop);

            for (int i = 0; i < RoundsCount; i++)
            {
                var eye = m_eyes[i];
                if (eye.Parent != null)
                    eye.Parent.RemoveChild(eye, ComponentRemoveMode.Pop);
            }

            // The entrance plays as a tracked action, and its Done opens the round through
            // OnRoundStarted.
            RunAction(pantherStartAction);
        }

        private void OnRoundStarted()
        {
            m_pantherStart.Visible = false;
            m_panther.Visible = true;

            // Skipped while a walk sequence is running, such as one started by recovery, so the
            // walk video is not replaced.
            if (!m_pantherWalking)
            {
                SetAnimation(m_panther, Path + "panther_idle.bik", m_recoveryResponse == null);
                m_panther.VideoPlayer.Start(0);
            }

            // First round only: a one-shot arrow video plays over each slot and is removed and
            // disposed when it ends.
            if (m_currentRound == 0)
            {
                for (int i = 0; i < ButtonsCount; i++)
                {
                    var video = new VideoSceneObject(m_roundScene.Game, this.m_contentManager, null);
                    video.VideoName = Path + "videos/arrow.bik";
                    video.Initialize();

                    var arrowObject = m_roundScene.FindById<SceneObject>(string.Format("arrow{0}.video", i + 1));

                    video.VideoPlayer.Loop = false;
                    arrowObject.AddChild(video);

                    video.VideoPlayer.Done += () =>
                    {
                        video.Visible = false;
                        arrowObject.RemoveChild(video, ComponentRemoveMode.Pop);
                        video.Dispose();
                    };

                    video.VideoPlayer.Start(0);
                }
            }

            // Recovery replays the stored choice and feeds its reply as if it had just arrived,
            // then clears it so that later rounds run normally.
            if (m_recoveryResponse != null)
            {
                WalkPanthera(m_recoveryResponse.userSelection);
                ShowResult(m_recoveryResponse, m_recoveryResponse.userSelection);
                m_recoveryResponse = null;
            }
            else
            {
                // Normal rounds start the button highlight, unless it has already started.
                if (m_btnsHighlightActvtr != null && !m_btnsHighlightActvtr.Started)
                    m_btnsHighlightActvtr.Start();
            }
        }

        private void OnFencePainted()
        {
            m_fencePainted = true;

            // If the reply has not arrived, ShowResult shows it and plays the sound later.
            if (m_result == null && m_recoveryResponse == null)
                return;

            ShowResultInternal(m_result);

            m_soundManager.Play(m_result.levelAmount != 0 ? "item_win" : "item_lose", false);
        }

        /// <summary>
        /// Marks the end of the walk-back; when a reply is already present, this triggers the full
        /// reveal.
        /// </summary>
        private void OnWalkedBack()
        {
            m_walkedBack = true;
            if (m_result != null || m_recoveryResponse != null)
                ShowResultInternal(m_result);
        }

        /// <summary>
        /// Order: the selection is reported first, WalkPanthera then disables controls, and the
        /// highlight is stopped last.
        /// </summary>
        private void OnFenceSelected(int fence)
        {
            ItemSelected.Invoke(fence);

            WalkPanthera(fence);

            StopBlinkingAnimation();
        }

        /// <summary>
        /// Ends the highlight and releases the blinking video; clearing both fields makes later
        /// calls skip.
        /// </summary>
        private void StopBlinkingAnimation()
        {
            if (m_btnsHighlightActvtr != null)
            {
                m_btnsHighlightActvtr.End();
                m_btnsHighlightActvtr = null;
            }
            if (m_videoBlinking != null)
            {
                m_videoBlinking.Dispose();
                m_videoBlinking = null;
            }
        }

        /// <summary>
        /// Builds the panther sequence for a zero-based fence: walk there, paint, walk back
        /// mirrored, a short idle, then idle again. LazyAction creates each inner action only when
        /// it is reached, so SetAnimation runs at the right moment.
        /// </summary>
        private void WalkPanthera(int fence)
        {
            if (m_scene == null)
                return;

            EnableControls(false);

            if (m_currentRound == 0)
            {
                for (int i = 0; i < 5; i++)
                {
                    m_scene.FindById<SceneObject>(string.Format("arrow{0}.video", i + 1)).Visible = false;
                }
            }

            // Fence index 0 has no walk or walk-back, so the sequence is paint, post-wait and idle
            // only.
            var needsWalk = fence > 0;
            AbstractIntervalAction walk = null;

            if (needsWalk)
            {
                walk = new LazyAction(() =>
                {
                    SetAnimation(m_panther, VideosPath + string.Format("panther_walk_{0}.bik", fence + 1), false);
                    m_panther.VideoPlayer.Start(0);
                    return new VideoAction(m_panther.VideoPlayer);
                });
            }

            var paint = new LazyAction(() =>
            {
                SetAnimation(m_panther, VideosPath + string.Format("panther_paint_{0}.bik", fence + 1), false);
                var vi = new VideoSceneObject(m_scene.Game, m_contentManager, null);
                // The fence video name uses the zero-based round and one-based fence (round 0,
                // fence 2 gives "fence_0_3.bik"), while the placeholder id uses one-based values
                // for both.
                vi.VideoName = VideosPath + string.Format("fence_{0}_{1}", m_currentRound, fence + 1) + ".bik";
                vi.Initialize();
                m_scene.FindById<SceneObject>(string.Format(ButtonPlaceholderMask, m_currentRound + 1, fence + 1)).AddChild(vi);
                vi.VideoPlayer.Loop = false;
                vi.VideoPlayer.Start(0);
                m_videos.Add(vi);
                return new VideoAction(m_panther.VideoPlayer);
            });
            // Painting ends when the panther's paint video ends, which sets m_fencePainted.
            paint.Done += OnFencePainted;

            AbstractIntervalAction walkBack = null;

            if (needsWalk)
            {
                walkBack = new LazyAction(() =>
                {
                    SetAnimation(m_panther, VideosPath + string.Format("panther_walk_{0}.bik", fence + 1), false);
                    m_panther.TransformModel.Origin = new Vector2D(m_panther.Size.Width, 0);
                    m_panther.TransformModel.Scale = new Vector2D(-1, 1);
                    return new VideoAction(m_panther.VideoPlayer);
                });

                walkBack.Done += () =>
                {
                    m_panther.TransformModel.Origin = Vector2D.Zero;
                    m_panther.TransformModel.Scale = Vector2D.One;
                };
            }

            // After a walk-back OnWalkedBack runs at once; without a walk it runs 400 ms later on
            // the game thread's synchronization context.
            var postWaitAction = new LazyAction(() =>
            {
                if (needsWalk)
                {
                    OnWalkedBack();
                }
                else
                {
                    Shared.Utils.BuildDelayedAction(OnWalkedBack, 400, m_scene.Game.Platform.GameThreadEnvironment.SynchronizationContext);
                }
               
                SetAnimation(m_panther, Path + "videos/panther_idle_2.bik", false);
                return new VideoAction(m_panther.VideoPlayer);
            });
          
            // Read when the sequence is built; during recovery m_recoveryResponse is still set
            // here, so the final idle does not loop.
            var isLoop = m_recoveryResponse == null;
            var postAction = new LazyAction(() =>
            {
                SetAnimation(m_panther, Path + "panther_idle.bik", isLoop);
                return new VideoAction(m_panther.VideoPlayer);
            });

            SequenceInterval action = needsWalk
                ? new SequenceInterval(walk, paint, walkBack, postWaitAction, postAction)
                : new SequenceInterval(paint, postWaitAction, postAction);

            // m_pantherWalking is true from the first step until the post-wait step ends.
            action.Beginning += () => m_pantherWalking = true;
            postWaitAction.Done += () => m_pantherWalking = false;

            RunAction(action);
        }

        /// <summary>
        /// Shows the total with comma grouping; does nothing after Destroy.
        /// </summary>
        private void SetTotalWin(int total)
        {
            if (m_scene == null)
                return;
            var text = m_scene.FindById<BitmapTextSceneObject>("totalwin.text");
            text.TextRenderer.Text = StringFormater.StringSeparatedByCommaFromNumber(total);
        }

        /// <summary>
        /// Delay in milliseconds, returned as a fixed value.
        /// </summary>
        public double GetWinningPopupDelay()
        {
            return 3000;
        }

        /// <summary>
        /// Stops the highlight and all tracked actions, then disposes the sound, round scene, round
        /// content and main scene. m_scene is cleared, and the guarded methods check it to do
        /// nothing afterwards.
        /// </summary>
        public void Destroy()
        {
            if (m_btnsHighlightActvtr != null)
            {
                m_btnsHighlightActvtr.Stop();
                m_btnsHighlightActvtr = null;
            }

            foreach (var activator in m_activators)
            {
                activator.Stop();
            }
            
            m_activators = null;

            if (m_soundManager != null)
            {
                m_soundManager.Dispose();
                m_soundManager = null;
            }

            if (m_roundScene != null)
            {
                m_roundScene.Dispose();
                m_roundScene = null;
            }

            if (m_roundContentManager != null)
            {
                m_roundContentManager.Dispose();
                m_roundContentManager = null;
            }

            m_scene.Dispose();
            m_scene = null;

            if (m_videoBlinking != null)
            {
                m_videoBlinking.Dispose();
                m_videoBlinking = null;
            }
        }
    }
}
