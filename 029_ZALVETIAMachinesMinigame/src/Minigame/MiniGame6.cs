/*
 * Runs a four-round bonus game in which the player picks a limited number of on-screen items per
 * round, and the server's answers drive the reveal animations. Each pick is sent to the server
 * from OnItemSelected, and a looping spark video covers the item until OnSelectionResponse builds
 * an interval-action chain with BuildShowdownAction. That chain reveals the item's win and, when
 * the server's key position matches, a key; once the level is over it also reveals every unpicked
 * item. Create either sets up a fresh round or prebuilds a replay of restored picks in
 * m_restoreAction, which Start launches. GotoNextRound resets per-round state, builds the next
 * scene, flies the key into the door, plays a door video, then fades out and disposes the old
 * scene. The per-round lists and dictionaries (m_selectionsMade, m_videosPlaying,
 * m_2ndRoundPicActvtrs) and m_key tie these steps together and are cleared between rounds and in
 * Destroy.
 */
using System;
using System.Collections.Generic;
using ZALVETIA.Machines.Shared;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Content;
using Evtero.Renderers;
using Evtero.Resource.Scene.V1;
using Evtero.Scene.V1.Builders.V1;
using Evtero.Scene.V2;
using Evtero.Utils;
using Evtero.Video;
using Slots.Common;
using Slots.Common.Screen;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Slots.Common.Plugin;
using VideoSceneObject = Evtero.Scene.V1.VideoSceneObject;

namespace ZALVETIA.Machines.Minigame.MiniGame
{
    /// <summary>
    /// Mini-game plugin whose rounds share one class; behaviour that differs per round is chosen by
    /// branching on _currRound (1 to 4) rather than by subclasses.
    /// </summary>
    public class MiniGame6 : MiniGamePlugin
    {
        private const string KEY_SPRITE_NAME = "_i_iconkey.spr";
        /// <summary>
        /// Scene ids are built by formatting these patterns with the 1-based item number, so
        /// zero-based selection 0 maps to "button1.video".
        /// </summary>
        private const string PULSE_VIDEO_PATTERN = "button{0}.video";
        /// <summary>
        /// The same pattern is rewritten with Replace("sprite", "tween") in
        /// HandleSelectionControlInit to name the round-2 wiggle tween file for the item.
        /// </summary>
        private const string SELECTION_PIC_SPRITE_PATTERN = "pic{0}.sprite";
        /// <summary>
        /// Looked up when an item has no static sprite; such an item is then never switched back to
        /// its picture after its reveal video.
        /// </summary>
        private const string SELECTION_PIC_VIDEO_PATTERN = "pic{0}.video";
        /// <summary>
        /// When a placeholder exists, the reveal video is attached to it; when it does not, the
        /// picture itself is animated instead.
        /// </summary>
        private const string SELECTION_PIC_PLACEHOLDER_PATTERN = "pic{0}.placeholder";
        /// <summary>
        /// Text shown for items the player picked; the non-selected variant below is used for items
        /// revealed at the end of a level.
        /// </summary>
        private const string TEXT_SELECTED_PATTERN = "pic{0}selected.text";
        private const string TEXT_NOTSELECTED_PATTERN = "pic{0}.text";

        /// <summary>
        /// Picks allowed per round, indexed by _currRound - 1: round 1 allows 5 picks, round 2
        /// allows 4, rounds 3 and 4 allow 3 each.
        /// </summary>
        private readonly int[] m_itemsAvailable = { 5, 4, 3, 3 };
        /// <summary>
        /// Scales for win amounts, chosen by GetScale so that longer numbers shrink and still fit.
        /// </summary>
        private readonly Vector2D[] m_textScales = { new Vector2D(1, 1), new Vector2D(0.75f, 0.75f), new Vector2D(0.6f, 0.6f), new Vector2D(0.5f, 0.5f) };

        /// <summary>
        /// Number of items in rounds 3 and 4; also the upper bound of the item loop in
        /// SetDimensionSource and one of the round-4 items whose draw order is left as it is.
        /// </summary>
        private const int SELECTION_ITEMS_COUNT = 10;

        /// <summary>
        /// Content manager for assets used in every round (spark, key and door videos); it is not
        /// the per-round manager, so it stays loaded when GotoNextRound unloads the previous
        /// round's content.
        /// </summary>
        private IContentManager m_allRoundsContentMngr;

        /// <summary>
        /// Picks left in the current round: set from m_itemsAvailable, lowered by one per pick;
        /// controls are disabled when it reaches zero, and negative values are shown as "0".
        /// </summary>
        private int m_itemsLeft;
        /// <summary>
        /// Set when a restored or answered pick hit the key position, and reset to false at the
        /// start of each new round.
        /// </summary>
        private bool m_keyFound;

        /// <summary>
        /// Общая для всех картинок-назначений анимация появления
        /// </summary>
        private Animation m_appearAnimation;

        /// <summary>
        /// Общая для всех картинок-назначений анимация затухания
        /// </summary>
        private Animation m_dimAnimation;

        /// <summary>
        /// Контейнер для всех графических объектов игры
        /// </summary>
        private SceneObject m_mainSceneContainer;

        /// <summary>
        /// Оставшееся количество возможных выборов (сектор "осталось")
        /// </summary>
        private BitmapTextSceneObject m_textPicksRemaining;

        /// <summary>
        /// Текущее информационное сообщение ("Пора выбирать предмет", "Пора выбирать ключ" и т.д.)
        /// </summary>
        private SceneObject m_currInfoText;

        /// <summary>
        /// Info-text sprites switched by SetInfoText; the found-key and key-unlocks ones can be
        /// absent from a round's scene, so BuildMainScene checks them for null.
        /// </summary>
        private SceneObject m_textPickAnObject;
        private SceneObject m_textKeepPicking;
        private SceneObject m_textFoundKey;
        private SceneObject m_textKeyUnlocks;

        /// <summary>
        /// Видео приветствия (первый раунд)
        /// </summary>
        private VideoSceneObject m_startVideo;

        /// <summary>
        /// Объект, отображающий ключ (2-й и 3-й раунды)
        /// </summary>
        private SceneObject m_key;

        /// <summary>
        /// ActionActivator'ы анимации, работающие в постоянном цикле для картинок второго раунда.
        /// Ключом выступает позиция (индекс) картинки
        /// </summary>
        private Dictionary<int, ActionActivator> m_2ndRoundPicActvtrs;

        /// <summary>
        /// Здесь будут храниться все запущенные картинку/видео выбора, чтобы потом можно было их удалить в случае необходимости
        /// </summary>
        private Dictionary<int, VideoSceneObject> m_videosPlaying = new Dictionary<int, VideoSceneObject>(6);

        /// <summary>
        /// Здесь храним все сделанные игроком выборы, чтобы избежать повтора
        /// </summary>
        private List<int> m_selectionsMade = new List<int>(5); // 5 max

        /// <summary>
        /// Z-порядок для видео и статических картинок выборов/назначений
        /// </summary>
        private int m_videosDrawOrder;

        /// <summary>
        /// Действие для продолжения/завершения bonus-сценарии после восстановления после выхода во время µG
        /// </summary>
        private AbstractIntervalAction m_restoreAction;

        /// <summary>
        /// Created in Create before base.Create() runs, so that overrides which build tween
        /// actions, such as HandleSelectionControlInit for round 2, already have a builder if they
        /// are called during it.
        /// </summary>
        private ActionBuilder m_actionBuilder;

        /// <summary>
        /// All setup is done by the base class; the extra constants passed to it are used only
        /// there.
        /// </summary>
        public MiniGame6(IGameService gameService, MinigameStartParams startParams,
            IDispatcher dispatcher, SlotsGame game, IContentManager commonContentManager) : 
            base(1, 6, gameService, startParams, dispatcher, game, commonContentManager)
        {
        }

        /// <summary>
        /// Sounds for every round come from the shared "bonus/common" location; the round number is
        /// put in front of each sound name when it is played.
        /// </summary>
        protected override string PathForSoundManager()
        {
            return "bonus/common";
        }

        /// <summary>
        /// Prepares the full-screen intro video and its sound hooks but does not play it; Start()
        /// starts the video and drops the reference.
        /// </summary>
        private void ShowIntro()
        {
            m_startVideo = CreateFullScreenVideo(_bonusPath + "/intro/movie.bik", _game, _roundContentManager);
            AddStartVideoHandlers(m_startVideo);

            // The intro sound name carries the round number, for example "1_start_bonus", matching
            // the naming used for other sounds.
            m_startVideo.VideoPlayer.Started += () =>
            {
                _soundManager.Play(_currRound + "_start_bonus", false, false);
            };

            // Stopped and Done do the same thing, so the background music replaces the intro sound
            // whether the intro is skipped or plays to its end.
            m_startVideo.VideoPlayer.Stopped += () =>
            {
                _soundManager.Stop(_currRound + "_start_bonus");
                _soundManager.Play("bg_music", false, false);
            };

            m_startVideo.VideoPlayer.Done += () =>
            {
                _soundManager.Stop(_currRound + "_start_bonus");
                _soundManager.Play("bg_music", false, false);
            };

            AddFullScreenVideo(m_startVideo, _rootScene);
        }



        /// <summary>
        /// Order matters: the action builder must exist before base.Create(), the all-rounds
        /// content manager before any pick or round change, and the restore replay only goes into
        /// m_restoreAction here, because it is started later from Start().
        /// </summary>
        public override void Create()
        {
            m_actionBuilder = new ActionBuilder();
            base.Create();

            m_allRoundsContentMngr = CreateManagedContentManager(_game.Platform, _globalContentManager, this.GetPackageName());

            // A fresh start gives the full pick count of the current round, for example 5 in round
            // 1.
            if (!_startParams.IsRestored) // init values as per first round
            {
                m_itemsLeft = m_itemsAvailable[_currRound - 1];
                UpdateTotalWinText();
            }
            else // do restore
            {
                // Restore path: replays picks already made so that the scene matches the server
                // state before the player continues.
                BonusLevelResponse restoredResponse = _bonusStartGameMessage;
                restoredResponse.GameRestoreHack();

                // When neither icons nor values came back there is nothing to replay, and the
                // round starts as restored by HandleRestore.
                if (restoredResponse.icons != null || restoredResponse.values != null)
                {
                    // Controls stay disabled while the replay runs; the icons branch enables them
                    // again when its sequence ends, and the other branch moves on to the next
                    // round.
                    EnableControls(false);

                    bool isFinished = false;
                    int icnsCnt;
                    int keyItemPosition = -1;

                    // With icons present, icons holds the picked positions and values holds their
                    // win amounts, in the same order; the key position is only known when
                    // KEYPOSITION was sent.
                    if (restoredResponse.icons != null) // finished level
                    {
                        isFinished = true;
                        icnsCnt = restoredResponse.icons.Count;

                        Dictionary<string, object> additionalValues = restoredResponse.additionalValues;

                        if (additionalValues.ContainsKey("KEYPOSITION"))
                        {
                            keyItemPosition = (int) additionalValues["KEYPOSITION"];
                            m_keyFound = true;
                        }
                    }
                    else // not finished
                    {
                        // Without icons, values holds the picked positions, and the amount for
                        // each comes from RESTORE_ICONS at that position; the key position must be
                        // present here, because it is unboxed with a direct cast.
                        icnsCnt = restoredResponse.values.Count;
                        keyItemPosition = (int) restoredResponse.GetAdditionalValue<object>("RESTORE_KEYPOSITION");
                        m_keyFound = true;
                    }

                    // create intervals for triggering appear-actions of each item
                    List<AbstractIntervalAction> userSelectionActions = new List<AbstractIntervalAction>(icnsCnt);

                    // Filled only in the branch without icons, with reveals of every position the
                    // player did not pick.
                    List<AbstractIntervalAction> nonUsrSelActions = new List<AbstractIntervalAction>();

                    // List of amounts indexed by item position; it is read in the branch without
                    // icons, both for picked items and for the rest of the board.
                    List<int> restoreValues = restoredResponse.GetAdditionalValueList<int>("RESTORE_ICONS");

                    // Each restored pick is recorded first so that the later scan of unpicked
                    // items and any duplicate checks see it.
                    for (int i = 0; i < icnsCnt; i++)
                    {
                        int selection;
                        int itemCurrentWin;

                        if (isFinished)
                        {
                            selection = (int) restoredResponse.icons[i];
                            itemCurrentWin = restoredResponse.values[i];
                            // in case of finished bonus actual item value is in 'values' property
                        }
                        else
                        {
                            selection = restoredResponse.values[i];
                            // Example: if values[i] is 3 and RESTORE_ICONS is [10, 20, 30, 40,
                            // ...], the item at position 3 is shown with 40.
                            itemCurrentWin = restoreValues[selection];
                            // in case of not finished bonus actual item value is value on position referred by'selection'
                        }

                        m_selectionsMade.Add(selection);

                        SceneObject selectionControl = _selectionControls[selection];

                        // Built as a user pick, so it uses the selected text and the reveal video
                        // or tween, and shows the key video when this position is the key.
                        var timingAction = BuildShowdownAction(selection, itemCurrentWin, keyItemPosition == selection, true);

                        // The pulse video and button are removed when this item's reveal starts,
                        // not up front, so items still waiting in the sequence look untouched
                        // until their turn.
                        timingAction.Beginning += delegate
                        {
                            // play sound as serverSelection-specific time action
                            _soundManager.Play(_currRound + "_" +  string.Format("video_animation{0}", selection + 1), false, false);

                            RemoveFromMainScene(m_mainSceneContainer.FindById<VideoSceneObject>(string.Format(PULSE_VIDEO_PATTERN, selection + 1)), true);
                            SetVisibility(selectionControl, false);
                        };

                        // The total and picks-left texts are refreshed after every single reveal,
                        // so the displayed sum grows step by step.
                        timingAction.Done += UpdateTotalWinText;

                        userSelectionActions.Add(timingAction);
                    }

                    AbstractIntervalAction showActionBefore;

                    if (isFinished)
                    {
                        // Picks made so far in a level still in progress are replayed one after
                        // another; the player then continues with the picks left, as computed by
                        // HandleRestore.
                        showActionBefore = new SequenceInterval(userSelectionActions);
                        showActionBefore.Done += () =>
                        {
                            EnableControls(true);
                            UpdateTotalWinText();
                        };
                    }
                    else
                    {
                        // The amount is read for every position before the check, so RESTORE_ICONS
                        // needs an entry for each selection control.
                        for (int i = 0; i < _selectionControls.Count; i++) // showing other selections actions
                        {
                            int serverSelection = restoreValues[i];

                            if (!m_selectionsMade.Contains(i))
                            {
                                AbstractIntervalAction nonUsrAction = BuildShowdownAction(i, serverSelection, keyItemPosition == i, false);

                                nonUsrSelActions.Add(nonUsrAction);
                            }
                        }

                        var nonUsrSelActionsSequence = new SequenceInterval(nonUsrSelActions);
                        var userSelectionActionsSequence = new SequenceInterval(userSelectionActions);

                        // The player's own picks are revealed first, then every other item, and
                        // only then does the game move to the next round.
                        showActionBefore = new SequenceInterval(userSelectionActionsSequence, nonUsrSelActionsSequence);
                        showActionBefore.Done += GotoNextRound;
                    }

                    // Kept until Start(), where it is wrapped in an activator on the root scene's
                    // frame pulse.
                    m_restoreAction = showActionBefore;
                }
            }

            // The intro plays only in round 1 and only when no picks were restored; a replay of
            // restored picks never shows it.
            if (m_selectionsMade.Count == 0 && _currRound == 1)
            {
                ShowIntro();
            }
            // Applied after the scene exists; GotoNextRound calls it again for each new scene.
            SetDimensionSource();
        }

        /// <summary>
        /// The intro and the restore replay are started only after base.Start(), and both
        /// references are cleared so a second call cannot start them again.
        /// </summary>
        public override void Start()
        {
            base.Start();

            if (m_startVideo != null)
            {
                m_startVideo.VideoPlayer.Start(0);
                m_startVideo = null;
            }

            // The replay is skipped if the plugin was disposed between Create and Start;
            // m_restoreAction is cleared in either case.
            if (!IsDisposed && m_restoreAction != null)
            {
                AddActivator(new ActionActivator(_rootScene.FramePulse, m_restoreAction), true);
            }

            m_restoreAction = null;
        }

        /// <summary>
        /// Works out the round and picks left from the server state. Example with icons: bonusLevel
        /// 1 and 2 icons gives round 2 and 4 - 2 = 2 picks left. Without icons the round equals
        /// bonusLevel: 0 means round 1 with all 5 picks, any other level means no picks left.
        /// </summary>
        protected override void HandleRestore(BonusLevelResponse bonusStartGameMessage)
        {
            int bonusLevel = (int) bonusStartGameMessage.bonusLevel;
            if (bonusStartGameMessage.icons != null)
            {
                _currRound = bonusLevel + 1;
                m_itemsLeft = m_itemsAvailable[_currRound - 1] - bonusStartGameMessage.icons.Count;
            }
            else
            {
                _currRound = bonusLevel;
                if (_currRound == 0)
                {
                    _currRound = 1;
                    m_itemsLeft = m_itemsAvailable[_currRound - 1];
                }
                else
                {
                    m_itemsLeft = 0;
                }
            }

            // When the server sends this flag as false, the round goes back by one, but never
            // below round 1; the key name is used exactly as the server sends it.
            if (bonusStartGameMessage.additionalValues.ContainsKey("USER_CHOISE_IN_NEW_LEWEL")
                && !bonusStartGameMessage.GetAdditionalValue("USER_CHOISE_IN_NEW_LEWEL", false)
                && _currRound > 1)
                _currRound--;

            // The running total is taken directly from the server amount rather than summed from
            // the restored picks.
            _totalWin2 = bonusStartGameMessage.amount;
        }

        /// <summary>
        /// A win uses the finish assets of the current round, while a loss uses a single lose
        /// folder shared by all rounds.
        /// </summary>
        protected override string GetFinishPath(int forRound, bool isWinning)
        {
            return isWinning ? GetRoundPath() + "win/" : _bonusPath + "/lose/";
        }

        private int GetRoundsCount()
        {
            return 4;
        }

        /// <summary>
        /// Rounds 1 and 2 have 8 items and rounds 3 and 4 have 10; for example
        /// GetSelectionsAvailable(3) returns 10.
        /// </summary>
        protected sealed override int GetSelectionsAvailable(int forRound)
        {
            return forRound < 3 ? 8 : SELECTION_ITEMS_COUNT;
        }

        /// <summary>
        /// Every round uses the same button id pattern, so item 1 is always "button1.button".
        /// </summary>
        protected override string GetSelectionsPattern(int forRound)
        {
            return "button{0}.button";
        }

        protected override BitmapTextSceneObject GetTotalWinText(SceneObject scene)
        {
            return scene.FindById<BitmapTextSceneObject>("win.text");
        }

        /// <summary>
        /// Builds one round's scene and caches its parts in fields; GotoNextRound calls it again
        /// for each later round, so every cached reference is overwritten per round.
        /// </summary>
        protected override SceneObject BuildMainScene()
        {
            // The round-2 wiggle dictionary is created before base.BuildMainScene() so that
            // HandleSelectionControlInit can register activators into it if the base calls it
            // while building.
            if (_currRound == 2)
            {
                m_2ndRoundPicActvtrs = new Dictionary<int, ActionActivator>(5);
            }

            // The root takes the size of its "container" child, which holds the real content and
            // becomes m_mainSceneContainer for every lookup by id.
            SceneObject mainSceneCont = base.BuildMainScene(); // this is not a real main scene, but a root instead

            SceneObject cont = mainSceneCont.FindById<SceneObject>("container");
            mainSceneCont.Size = new Size(cont.Size.Width, cont.Size.Height);

            m_mainSceneContainer = cont;

            m_textPicksRemaining = cont.FindById<BitmapTextSceneObject>("picks.text");
            // Reveal videos and pictures get a draw order one below the background sprite's, via
            // their placeholders in BuildShowdownAction.
            m_videosDrawOrder = cont.FindById<SceneObject>("bg.sprite").DrawOrder - 1;

            // Only the first animation of each tween file is used; the appear and dim tweens are
            // shared by every item in the round.
            m_appearAnimation = _roundContentManager.Load<Animation[]>(GetRoundPath() + "appear.tween")[0];
            m_dimAnimation = _roundContentManager.Load<Animation[]>(GetRoundPath() + "dim.tween")[0];

            m_textPickAnObject = cont.FindById<SceneObject>("pickanbbject.textsprite");
            m_textKeepPicking = cont.FindById<SceneObject>("keeppicking.textsprite");

            m_textFoundKey = cont.FindById<SceneObject>("foundkey.textsprite");
            m_textKeyUnlocks = cont.FindById<SceneObject>("keyunlocks.textsprite");

            // Each round starts with the pick-an-object text active and the other info texts
            // hidden, so SetInfoText can later hide whichever one is current.
            m_currInfoText = m_textPickAnObject;
            SetVisibility(m_textKeepPicking, false);

            if (m_textFoundKey != null)
            {
                SetVisibility(m_textFoundKey, false);
            }

            if (m_textKeyUnlocks != null)
            {
                SetVisibility(m_textKeyUnlocks, false);
            }

            // Round 4 has an animated sky; it is initialised here, and playback is posted to the
            // game thread through the dispatcher, with debug logs tracing the thread before,
            // inside and after the post.
            if (_currRound == 4)
            {
                var skySprite = mainSceneCont.FindById<VideoSceneObject>("sky.video");
                skySprite.Initialize();

                var typeName = GetType().FullName;
                var debugName = "MiniGame6.BuildMainScene()";

                Log.Debug(
                    $"Lock debug: type = {typeName}. Method name = {debugName}. Entering SynchronizationContext.Post(), going to UI thread. Current thread ID = {Environment.CurrentManagedThreadId}");

                _dispatcher.ToGameThreadAsync(
                    () =>
                    {
                        Log.Debug(
                            $"Lock debug: type = {typeName}. Method name = {debugName}. SynchronizationContext.Post() started. Current thread ID = {Environment.CurrentManagedThreadId}");

                        skySprite.VideoPlayer.Start(0);

                        Log.Debug(
                            $"Lock debug: type = {typeName}. Method name = {debugName}. SynchronizationContext.Post() finished. Current thread ID = {Environment.CurrentManagedThreadId}");
                    });

                Log.Debug(
                    $"Lock debug: type = {typeName}. Method name = {debugName}. Exited SynchronizationContext.Post(). Current thread ID = {Environment.CurrentManagedThreadId}");
            }

            return mainSceneCont;
        }

        /// <summary>
        /// Called for each selection control: it starts the item's pulse video on the game thread,
        /// and in round 2 it builds an endless wiggle, or in round 3 it loops a picture video for
        /// two items.
        /// </summary>
        protected override void HandleSelectionControlInit(int selectionIndex, SceneObject control, SceneObject scene)
        {
            VideoSceneObject pulseVideo = scene.FindById<VideoSceneObject>(string.Format(PULSE_VIDEO_PATTERN, selectionIndex + 1));
            pulseVideo.Initialize();

            var typeName = GetType().FullName;
            var debugName = "MiniGame6.HandleSelectionControlInit()";

            Log.Debug(
                $"Lock debug: type = {typeName}. Method name = {debugName}. Entering SynchronizationContext.Post(), going to UI thread. Current thread ID = {Environment.CurrentManagedThreadId}");

            _dispatcher.ToGameThreadAsync(
                () =>
                {
                    Log.Debug(
                        $"Lock debug: type = {typeName}. Method name = {debugName}. SynchronizationContext.Post() started. Current thread ID = {Environment.CurrentManagedThreadId}");

                    // The null-conditional leaves items without a video player silently skipped,
                    // unlike the other Start calls in this file.
                    pulseVideo.VideoPlayer?.Start(0);

                    Log.Debug(
                        $"Lock debug: type = {typeName}. Method name = {debugName}. SynchronizationContext.Post() finished. Current thread ID = {Environment.CurrentManagedThreadId}");
                });

            Log.Debug(
                $"Lock debug: type = {typeName}. Method name = {debugName}. Exited SynchronizationContext.Post(). Current thread ID = {Environment.CurrentManagedThreadId}");

            if (_currRound == 2)
            {
                // Loads "pic{n}.tween" from the round folder; items without that tween get no
                // wiggle.
                Animation[] wiggleAnims = _roundContentManager.Load<Animation[]>(GetRoundPath() + string.Format(SELECTION_PIC_SPRITE_PATTERN.Replace("sprite", "tween"), selectionIndex + 1));
                if (wiggleAnims != null)
                {
                    // The wiggle repeats (built with a repeat count of 0) until
                    // BuildShowdownAction stops it when the item is revealed.
                    AbstractIntervalAction actionPic = new RepeatInterval(Utils.BuildAction(
                        scene.FindById<SceneObject>(
                            string.Format(SELECTION_PIC_SPRITE_PATTERN, selectionIndex + 1)), wiggleAnims[0],
                        m_actionBuilder, _game), 0);

                    ActionActivator actvtr = new ActionActivator(_rootScene.FramePulse, actionPic);

                    // Keyed by zero-based index so BuildShowdownAction can find and stop it;
                    // Dictionary.Add throws if the same index is registered twice in one round.
                    m_2ndRoundPicActvtrs.Add(selectionIndex, actvtr);

                    Log.Debug(
                        $"Lock debug: type = {typeName}. Method name = {debugName}. Entering SynchronizationContext.Post(), going to UI thread. Current thread ID = {Environment.CurrentManagedThreadId}");

                    _dispatcher.ToGameThreadAsync(
                        () =>
                        {
                            Log.Debug(
                                $"Lock debug: type = {typeName}. Method name = {debugName}. SynchronizationContext.Post() started. Current thread ID = {Environment.CurrentManagedThreadId}");

                            actvtr.Start();

                            Log.Debug(
                                $"Lock debug: type = {typeName}. Method name = {debugName}. SynchronizationContext.Post() finished. Current thread ID = {Environment.CurrentManagedThreadId}");
                        });

                    Log.Debug(
                        $"Lock debug: type = {typeName}. Method name = {debugName}. Exited SynchronizationContext.Post(). Current thread ID = {Environment.CurrentManagedThreadId}");
                }
            }
            else if (_currRound == 3)
            {
                // Hack for animations on 3rd round
                if (selectionIndex == 2 || selectionIndex == 5)
                {
                    // Only zero-based items 2 and 5 (items 3 and 6) in round 3 have a looping
                    // picture video started here.
                    VideoSceneObject staticVideo =
                        scene.FindById<VideoSceneObject>(string.Format(SELECTION_PIC_VIDEO_PATTERN, selectionIndex + 1));

                    staticVideo.Initialize();
                    staticVideo.VideoPlayer.Loop = true;

                    Log.Debug(
                        $"Lock debug: type = {typeName}. Method name = {debugName}. Entering SynchronizationContext.Post(), going to UI thread. Current thread ID = {Environment.CurrentManagedThreadId}");

                    _dispatcher.ToGameThreadAsync(
                        () =>
                        {
                            Log.Debug(
                                $"Lock debug: type = {typeName}. Method name = {debugName}. SynchronizationContext.Post() started. Current thread ID = {Environment.CurrentManagedThreadId}");

                            staticVideo.VideoPlayer.Start(0);

                            Log.Debug(
                                $"Lock debug: type = {typeName}. Method name = {debugName}. SynchronizationContext.Post() finished. Current thread ID = {Environment.CurrentManagedThreadId}");
                        });

                    Log.Debug(
                        $"Lock debug: type = {typeName}. Method name = {debugName}. Exited SynchronizationContext.Post(). Current thread ID = {Environment.CurrentManagedThreadId}");
                }
            }
        }

        /// <summary>
        /// Updates local state at once and sends the pick to the server; the reveal itself waits
        /// for OnSelectionResponse, and a looping spark video covers the item in the meantime.
        /// </summary>
        protected override void OnItemSelected(int selection)
        {
            Log.Debug("OnItemSelected: serverSelection=" + selection + (_cheatOnNextSelection ? " (cheating)" : ""));

            // Controls are disabled as soon as the last pick is used, before the server answers,
            // so no extra pick can be sent.
            m_itemsLeft--;
            if (m_itemsLeft <= 0)
            {
                EnableControls(false);
            }

            // The pick is recorded before the request is sent, so it is already in the list if the
            // answer arrives quickly; RollbackSelectionChanges corrects the entry if the server
            // chose another item.
            m_selectionsMade.Add(selection);
            UpdatePicksRemainingText();
            SendSelectionRequest(selection);

            SceneObject selectionCntrl = _selectionControls[selection];

            VideoSceneObject video = new VideoSceneObject(_game, m_allRoundsContentMngr);
            video.VideoName = _bonusPath + "/all_rounds/spark.bik";
            video.Initialize();

            video.DrawOrder = selectionCntrl.DrawOrder;

            video.VideoPlayer.Loop = true;
            // Centres the spark on the button: a control at (100, 200) sized 80x60 puts the spark
            // at (140, 230), and the origin at half the frame size keeps the video centred on that
            // point.
            video.TransformModel.Position = new Vector2D(selectionCntrl.TransformModel.Position.X + selectionCntrl.Size.Width / 2f,
                selectionCntrl.TransformModel.Position.Y + selectionCntrl.Size.Height / 2f);
            video.TransformModel.Origin = new Vector2D((int)video.VideoPlayer.VideoDescription.FrameWidth / 2f, (int)video.VideoPlayer.VideoDescription.FrameHeight / 2f);

            // The button and its pulse video are hidden only once the spark actually starts, so
            // the item does not flash empty before the first frame.
            video.VideoPlayer.Started += () =>
            {
                SetVisibility(selectionCntrl, false);
                RemoveFromMainScene(m_mainSceneContainer.FindById<VideoSceneObject>(string.Format(PULSE_VIDEO_PATTERN, selection + 1)), true);
            };

            m_mainSceneContainer.AddChild(video);
            // Dictionary.Add throws if the same position is picked twice in one round; the entry
            // is removed when that item's reveal begins or on rollback.
            m_videosPlaying.Add(selection, video);

            var typeName = GetType().FullName;
            var debugName = "MiniGame6.OnItemSelected()";

            Log.Debug(
                $"Lock debug: type = {typeName}. Method name = {debugName}. Entering SynchronizationContext.Post(), going to UI thread. Current thread ID = {Environment.CurrentManagedThreadId}");

            _dispatcher.ToGameThreadAsync(
                () =>
                {
                    Log.Debug(
                        $"Lock debug: type = {typeName}. Method name = {debugName}. SynchronizationContext.Post() started. Current thread ID = {Environment.CurrentManagedThreadId}");

                    video.VideoPlayer.Start(0);

                    Log.Debug(
                        $"Lock debug: type = {typeName}. Method name = {debugName}. SynchronizationContext.Post() finished. Current thread ID = {Environment.CurrentManagedThreadId}");
                });

            Log.Debug(
                $"Lock debug: type = {typeName}. Method name = {debugName}. Exited SynchronizationContext.Post(). Current thread ID = {Environment.CurrentManagedThreadId}");
        }

        /// <summary>
        /// Turns the server answer into one action chain: the reveal of the pick, then, if the
        /// level is over, reveals of every other item, then a closing step that finishes the bonus,
        /// moves to the next round, or only refreshes texts.
        /// </summary>
        protected override void OnSelectionResponse(BonusLevelResponse response, int localSelection)
        {
            // The key position is the first zIcon's position, or -1 when none came back, so
            // without zIcons no pick can match.
            int keyPosition = response.zIcons != null && response.zIcons.Count > 0 ? response.zIcons[0].position : -1;
            bool keyFound = keyPosition == response.userSelection;
            // Combined with OR so that a key found earlier in the round is not forgotten by a
            // later miss.
            m_keyFound |= keyFound; // in case of level fail, we don't want to re-show all possible choices

            double itemWin = response.levelAmount;
            int serverSelection = response.userSelection;

            // The server decides which item counts as picked; if it differs from the clicked one,
            // the local list, spark and buttons are switched over before the reveal is built.
            if (serverSelection != localSelection)
            {
                RollbackSelectionChanges(serverSelection, localSelection);
            }

            _totalWin2 = response.amount; // hide total win value update

            // icons carries a value for each position only once the level is over, which is when
            // it has more than one entry.
            bool levelOver = response.icons.Count > 1;
            // Compared case-insensitively, so "closed" and "Closed" also end the whole bonus.
            bool isFinalLevel = response.bonusState != null && response.bonusState.ToUpperInvariant().Equals("CLOSED");

            AbstractIntervalAction timingAction = BuildShowdownAction(serverSelection, itemWin, keyFound, true);

            timingAction.Beginning += () =>
            {
                // play sound as serverSelection-specific time action
                _soundManager.Play(_currRound + "_" + string.Format("video_animation{0}", serverSelection + 1), false, false);
            };

            Action finishingAction;

            if (levelOver)
            {
                // This is the same list object as m_selectionsMade, not a copy, so it already
                // contains the server-corrected pick.
                List<int> remSelControlsIndices = m_selectionsMade;

                int selCntrlsCnt = _selectionControls.Count;
                // Capacity is the expected number of unpicked items, for example 8 - 5 = 3 in
                // round 1.
                List<int> showableSelControlsIndices = new List<int>(selCntrlsCnt - m_itemsAvailable[_currRound - 1]);

                for (int i = 0; i < selCntrlsCnt; i++) // show non-selected images
                {
                    if (!remSelControlsIndices.Contains(i))
                    {
                        showableSelControlsIndices.Add(i);
                    }
                }

                var nonSelIntervalActions = new List<AbstractIntervalAction>(showableSelControlsIndices.Count);

                foreach (int i in showableSelControlsIndices)
                {
                    // In a finished level icons is indexed by position, so entry i gives the
                    // amount hidden behind item i.
                    int otherSeletion = (int) response.icons[i];

                    AbstractIntervalAction actionNoSelection = BuildShowdownAction(i, otherSeletion, i == keyPosition, false);
                    nonSelIntervalActions.Add(actionNoSelection);
                }

                SequenceInterval nonSelectionActions = new SequenceInterval(nonSelIntervalActions);
                SequenceInterval selectionActions = new SequenceInterval(timingAction, nonSelectionActions);
                // The pick's reveal now runs first and the other items' reveals run after it, so
                // the finishing step attached below waits for all of them.
                timingAction = selectionActions;
            }

            if (isFinalLevel) // the wohle bonus quest is over?
            {
                // The bonus ends 1500 ms after the last reveal, with totals taken from this
                // response.
                finishingAction = () => Finish(new FinishResult(response.totalWin, response.totalbet, response.bonusFinishType > 1, true), 1500);
            }
            else if (levelOver)
            {
                // Between rounds, the key-unlocks text is shown and the next round starts 1500 ms
                // later; UpdateInfoText leaves that text in place while it is current.
                finishingAction = () =>
                {
                    UpdateTotalWinText();
                    SetInfoText(m_textKeyUnlocks);
                    BuildDelayedAction(GotoNextRound, 1500);
                };
            }
            else
            {
                finishingAction = UpdateTotalWinText;
            }

            // Attached after the possible wrap above, so the closing step runs after the whole
            // chain and not only after the pick's own reveal.
            timingAction.Done += finishingAction;

            AddActivator(new ActionActivator(_rootScene.FramePulse, timingAction), true);
        }

        /// <summary>
        /// Makes local state follow the server's choice: the list entry is swapped, the spark on
        /// the clicked item is removed, and the clicked button shows again while the server's one
        /// is hidden.
        /// </summary>
        private void RollbackSelectionChanges(int serverSelection, int localSelection)
        {
            m_selectionsMade.Remove(localSelection);
            m_selectionsMade.Add(serverSelection);

            if (m_videosPlaying.ContainsKey(localSelection))
            {
                VideoSceneObject videoScene = m_videosPlaying[localSelection];
                RemoveFromMainScene(videoScene, true);
                m_videosPlaying.Remove(localSelection);
            }

            SetVisibility(_selectionControls[localSelection], true);
            SetVisibility(_selectionControls[serverSelection], false);
        }

        /// <summary>
        /// Builds the reveal of one item and returns it without starting it. Player picks get a
        /// video or tween, the selected text and possibly the key video. Other items are dimmed and
        /// get the non-selected text, with a static key sprite when they hold the key. Parts that
        /// must run together are combined in ParallelInterval.
        /// </summary>
        private AbstractIntervalAction BuildShowdownAction(int selection, double winAmount, bool showKey, bool isUserSelection)
        {
            int selectionNumber = selection + 1;
            SceneObject selectionControl = _selectionControls[selection];

            AbstractIntervalAction beforeMainAction;

            // The wiggle is stopped as soon as the action is built, not when it runs, and removed
            // from the dictionary so it is stopped only once.
            if (_currRound == 2 && m_2ndRoundPicActvtrs.ContainsKey(selection))
            {
                ActionActivator wiggleActivator = m_2ndRoundPicActvtrs[selection];
                m_2ndRoundPicActvtrs.Remove(selection);
                wiggleActivator.Stop();
            }

            BitmapTextSceneObject text = m_mainSceneContainer.FindById<BitmapTextSceneObject>(string.Format(isUserSelection ? TEXT_SELECTED_PATTERN : TEXT_NOTSELECTED_PATTERN, selectionNumber));

            // The win text is hidden, filled with the comma-separated amount and scaled now, and
            // made visible only when its appear animation begins.
            SetVisibility(text, false);
            text.TextRenderer.Text = StringFormater.StringSeparatedByCommaFromNumber(winAmount);
            text.TransformModel.Scale = GetScale(winAmount);

            AbstractIntervalAction textBeforeAction = Utils.BuildAction(text, m_appearAnimation, m_actionBuilder, _game);
            textBeforeAction.Beginning += delegate { SetVisibility(text, true); };

            bool restoreSelectionPic = true;
            SceneObject selectionPic = m_mainSceneContainer.FindById<SceneObject>(string.Format(SELECTION_PIC_SPRITE_PATTERN, selectionNumber));

            // Items without a static sprite fall back to their picture video, and
            // restoreSelectionPic is cleared so that object is not shown again after the reveal
            // video.
            if (selectionPic == null)
            {
                selectionPic = m_mainSceneContainer.FindById<SceneObject>(string.Format(SELECTION_PIC_VIDEO_PATTERN, selectionNumber));
                restoreSelectionPic = false;
            }

            // These items (1-based numbers: round 1 items 3 and 7, round 4 items 2 and 4) keep the
            // reveal video's last frame instead of switching back to the picture.
            if ((_currRound == 1 && (selectionNumber == 7 || selectionNumber == 3)) || (_currRound == 4 && (selectionNumber == 2 || selectionNumber == 4)))
            {
                restoreSelectionPic = false;
            }

            SceneObject videoPlaceholder = m_mainSceneContainer.FindById<SceneObject>(string.Format(SELECTION_PIC_PLACEHOLDER_PATTERN, selectionNumber));

            // With no placeholder, the picture is both the animated object and the key anchor,
            // which makes the tween branch below run for a player pick.
            if (videoPlaceholder == null)
            {
                // animation is applied to static picture (restoring)
                videoPlaceholder = selectionPic;
            }
            else
            {
                // && binds tighter than ||, so this reads: any round but 4, or round 4 except
                // items 4 and 10, which keep their own draw order.
                if (_currRound != 4 || _currRound == 4 && selectionNumber != 4 && selectionNumber != SELECTION_ITEMS_COUNT)
                {
                    videoPlaceholder.DrawOrder = m_videosDrawOrder;
                }
            }

            if (isUserSelection)
            {
                AbstractIntervalAction formerMainAction;

                // When the picture is animated directly, a "video{n}.tween" plays on it instead of
                // a video; the spark is still removed when it begins.
                if (videoPlaceholder == selectionPic)
                {
                    // if we are restoring, just wiggle planned image, otherwise,  replace image with video (image is later restored)
                    Animation selectionAnim = _roundContentManager.Load<Animation[]>(GetRoundPath() +
                                                                                     string.Format("video{0}.tween", selectionNumber))[0];
                    formerMainAction = Utils.BuildAction(selectionPic, selectionAnim, m_actionBuilder, _game);
                    formerMainAction.Beginning += delegate
                    {
                        if (m_videosPlaying.ContainsKey(selection))
                        {
                            RemoveFromMainScene(m_videosPlaying[selection], true);
                            m_videosPlaying.Remove(selection);
                        }
                    };
                }
                else
                {
                    // The reveal video is loaded from the round's content manager and attached to
                    // the placeholder, so its position is relative to the placeholder.
                    VideoSceneObject videoSelection = new VideoSceneObject(_game, _roundContentManager)
                    {
                        VideoName = GetRoundPath() + string.Format("video{0}.bik", selectionNumber)
                    };
                    videoSelection.Initialize();
                    videoSelection.VideoPlayer.Loop = false;
                    videoPlaceholder.AddChild(videoSelection);

                    formerMainAction = new VideoAction(videoSelection.VideoPlayer);

                    // When the video starts, the picture is hidden and the spark removed, so only
                    // the reveal video shows on that spot.
                    formerMainAction.Beginning += delegate
                    {
                        SetVisibility(selectionPic, false);
                        if (m_videosPlaying.ContainsKey(selection))
                        {

                            RemoveFromMainScene(m_videosPlaying[selection], true);
                            m_videosPlaying.Remove(selection);
                        }
                    };

                    // When it ends, items allowed to restore swap back to their picture; in every
                    // case the placeholder gets the picture's draw order back from
                    // m_videosDrawOrder.
                    formerMainAction.Done += delegate
                    {
                        if (restoreSelectionPic)
                        {
                            SetVisibility(selectionPic, true);
                            RemoveFromMainScene(videoSelection, true);
                        }
                        videoPlaceholder.DrawOrder = selectionPic.DrawOrder;
                    };
                }

                // A user pick on the key position plays the key video after the reveal; the key
                // stays in m_key so GotoNextRound can fly it into the door.
                if (showKey)
                {
                    SceneObject alienToHide = videoPlaceholder;

                    VideoSceneObject keyVid = new VideoSceneObject(_game, m_allRoundsContentMngr)
                    {
                        VideoName = _bonusPath + "/all_rounds/key.bik"
                    };
                    keyVid.Initialize();
                    keyVid.DrawOrder = selectionControl.DrawOrder;
                    keyVid.VideoPlayer.Loop = false;

                    keyVid.TransformModel.Origin =
                        new Vector2D((int)keyVid.VideoPlayer.VideoDescription.FrameWidth / 2f,
                            (int)keyVid.VideoPlayer.VideoDescription.FrameHeight / 2f);

                    // These checks use the zero-based selection (round 1 index 7 is item 8; round
                    // 3 indices 8 and 9 are items 9 and 10), unlike the 1-based checks on
                    // selectionNumber above. The default puts the key at the centre of the
                    // placeholder, for example a placeholder at (300, 100) sized 200x100 gives
                    // (400, 150).
                    if (_currRound == 1 && selection == 7)
                    {
                        keyVid.TransformModel.Position = new Vector2D(
                            alienToHide.TransformModel.Position.X + (alienToHide.Size.Width / 1.4f),
                            alienToHide.TransformModel.Position.Y + (alienToHide.Size.Height / 1.4f));
                    }
                    else if (_currRound == 3 && selection == 8)
                    {
                        keyVid.TransformModel.Position = new Vector2D(
                            alienToHide.TransformModel.Position.X + (alienToHide.Size.Width / 2f),
                            alienToHide.TransformModel.Position.Y + alienToHide.Size.Height);
                    }
                    else if (_currRound == 3 && selection == 9)
                    {
                        keyVid.TransformModel.Position = new Vector2D(
                            alienToHide.TransformModel.Position.X + (alienToHide.Size.Width / 2f),
                            alienToHide.TransformModel.Position.Y + (alienToHide.Size.Height / 1.6f));
                    }
                    else
                    {
                        keyVid.TransformModel.Position = new Vector2D(
                            alienToHide.TransformModel.Position.X + (alienToHide.Size.Width / 2f),
                            alienToHide.TransformModel.Position.Y + (alienToHide.Size.Height / 2f));
                    }

                    // Added to the main container rather than the placeholder, which is why the
                    // placeholder's own position is added to the offset above.
                    m_mainSceneContainer.AddChild(keyVid);
                    m_key = keyVid;

                    VideoAction keyAction = new VideoAction(keyVid.VideoPlayer);

                    keyAction.Beginning += delegate { _soundManager.Play(_currRound + "_item_win", false, false); };

                    // Gives 2.5 seconds alongside the key video; the found-key text shows at its
                    // start, and when it ends the item sound plays and the info text is updated 1
                    // second later.
                    AbstractIntervalAction keyVideoTime = new EmptyIntervalAction(0) { DurationInMilliseconds = 2500 }; // some time to see key and then disappear

                    keyVideoTime.Done += delegate
                    {
                        _soundManager.Play(_currRound + "_item", false, false);
                        BuildDelayedAction(UpdateInfoText, 1000);
                    };

                    keyVideoTime.Beginning += delegate { SetInfoText(m_textFoundKey); };

                    // The key part starts only after the item's own reveal has finished.
                    formerMainAction = new SequenceInterval(formerMainAction, new ParallelInterval(keyVideoTime, keyAction));
                }
                else
                {
                    // Without a key, the item sound starts with the win text and the info text is
                    // updated when that text has appeared.
                    textBeforeAction.Done += delegate { UpdateInfoText(); };
                    textBeforeAction.Beginning += delegate { _soundManager.Play(_currRound + "_item", false, false); };
                }

                // The item's reveal and its win text start together; the key part, if any, is
                // already chained inside formerMainAction.
                beforeMainAction = new ParallelInterval(formerMainAction, textBeforeAction);
            }
            else
            { // hide dude with animation
                // The picture's existing render effect, if any, is passed to the dim animation.
                AbstractIntervalAction dudeHideAction = (selectionPic.RenderStates.Effect == null)
                    ? Utils.BuildAction(selectionPic, m_dimAnimation, m_actionBuilder, _game)
                    : Utils.BuildAction(selectionPic, m_dimAnimation, m_actionBuilder, _game, selectionPic.RenderStates.Effect);

                VideoSceneObject pulseVideo = m_mainSceneContainer.FindById<VideoSceneObject>(string.Format(PULSE_VIDEO_PATTERN, selection + 1));

                // The item's pulse video is removed only when its dim animation starts, so the
                // items waiting later in the sequence keep pulsing.
                dudeHideAction.Beginning += delegate
                {
                    if (_currRound == 2 && m_2ndRoundPicActvtrs.ContainsKey(selection))
                    {
                        ActionActivator wiggleActivator = m_2ndRoundPicActvtrs[selection];
                        m_2ndRoundPicActvtrs.Remove(selection);
                        wiggleActivator.Stop();
                    }

                    RemoveFromMainScene(pulseVideo, true);
                };

                // A key not picked by the player is shown as a static sprite made a child of the
                // placeholder, so its position is relative to the placeholder, with the origin at
                // the centre of the current frame.
                if (showKey)
                {
                    SpriteSceneObject keySprite = new SpriteSceneObject(_game, _roundContentManager);
                    keySprite.SpriteName = GetRoundPath() + KEY_SPRITE_NAME;
                    keySprite.Initialize();
                    keySprite.DrawOrder = _selectionControls[selection].DrawOrder;

                    // Size comes from the current frame of the sprite sheet, for example a 64x48
                    // frame gives origin (32, 24) and the same scene size.
                    Size keySize = keySprite.SpriteRenderer.SpriteFrameSheet.FrameArray[keySprite.SpriteRenderer.Frame].Dimension;
                    keySprite.TransformModel.Origin = new Vector2D(keySize.Width / 2f, keySize.Height / 2f);

                    // Same special cases as the key video (zero-based round 1 index 7, round 3
                    // index 8), but measured from the placeholder's own top-left corner since the
                    // sprite is its child.
                    if (_currRound == 1 && selection == 7)
                    {
                        keySprite.TransformModel.Position = new Vector2D(videoPlaceholder.Size.Width / 1.4f,
                            videoPlaceholder.Size.Height / 1.4f);
                    }
                    else if (_currRound == 3 && selection == 8)
                    {
                        keySprite.TransformModel.Position = new Vector2D(videoPlaceholder.Size.Width / 2f,
                            videoPlaceholder.Size.Height);
                    }
                    else
                    {
                        keySprite.TransformModel.Position = new Vector2D(videoPlaceholder.Size.Width / 2f,
                            videoPlaceholder.Size.Height / 2f);
                    }


                    keySprite.Size = new Size(keySize.Width, keySize.Height);

                    SetVisibility(keySprite, false);
                    videoPlaceholder.AddChild(keySprite);

                    AbstractIntervalAction showKeyAct = Utils.BuildAction(keySprite, m_appearAnimation, m_actionBuilder, _game);
                    showKeyAct.Beginning += delegate
                    {
                        SetVisibility(keySprite, true);
                    };

                    // The dimming, the win text and the key sprite start together.
                    beforeMainAction = new ParallelInterval(dudeHideAction, textBeforeAction, showKeyAct);
                }
                else
                {
                    beforeMainAction = new ParallelInterval(dudeHideAction, textBeforeAction);
                }
            }

            return beforeMainAction;
        }

        /// <summary>
        /// Also called from delayed and Done callbacks, so it returns early once the plugin is
        /// disposed.
        /// </summary>
        private void GotoNextRound()
        {
            if (IsDisposed)
            {
                return;
            }

            // The old round's path is read before _currRound is increased, because the old scene's
            // transition tween lives there.
            string oldRoundPath = GetRoundPath();
            _currRound++;
            Log.Debug("GotoNextRound: curr round = " + _currRound);

            // After round 4 there is no next round, so the bonus finishes after 2 seconds with no
            // result passed.
            if (_currRound > GetRoundsCount())
            {
                Log.Debug("   oops.. all rounds played");
                Finish(null, 2000); // 2 sec for animations
            }
            else
            {
                // Per-round state is reset before the new scene is built: key flag, full pick
                // count, spark videos disposed, pick list emptied.
                m_keyFound = false;
                m_itemsLeft = m_itemsAvailable[_currRound - 1];
                foreach (KeyValuePair<int, VideoSceneObject> kvp in m_videosPlaying)
                {
                    kvp.Value.Dispose();
                }
                m_videosPlaying.Clear();
                m_selectionsMade.Clear();

                SlotsGame gameCopy = _game;
                // The old content manager and scene are captured before BuildMainScene, which
                // builds the next round's scene, so the old ones can still be unloaded and
                // disposed after the fade-out.
                IContentManager prevContentManager = _roundContentManager;
                SceneObject mainScenePrev = _mainScene;
                SceneObject sceneCntr = BuildMainScene();

                EnableControls(false);

                _mainScene = sceneCntr;
                // The new scene is placed one draw order below the old one, so the old scene stays
                // visible until its disappear transition finishes.
                sceneCntr.DrawOrder = mainScenePrev.DrawOrder - 1;

                _rootScene.AddChild(sceneCntr);

                SetDimensionSource();

                AbstractIntervalAction hidePrevAction = Utils.BuildAction(mainScenePrev, prevContentManager.Load<Animation[]>(oldRoundPath + "transition_disappear.tween")[0], m_actionBuilder, _game);
                // Only after the old scene has faded is it removed and disposed, its content
                // unloaded, and the controls of the new round enabled.
                hidePrevAction.Done += delegate  // give access to rounds 2..4
                {
                    _rootScene.RemoveChild(mainScenePrev, ComponentRemoveMode.SelfOnly);
                    mainScenePrev.Dispose();
                    prevContentManager.UnLoad();
                    prevContentManager.Dispose();

                    EnableControls(true);
                    UpdateTotalWinText();
                };


                // The door objects are looked up in the old scene, since the door opening belongs
                // to the round being left.
                SceneObject doorSprite = mainScenePrev.FindById<SceneObject>("door.sprite");
                SceneObject doorPlaceholder = mainScenePrev.FindById<SceneObject>("door.placeholder");

                AbstractIntervalAction animateKey = null;

                // The key flies over 1000 ms from where it sits to the door's world position plus
                // its origin, offset by 15% of the door's width and 50% of its height, shrinking
                // from scale 1 to 0.2. The square-root time function moves it quickly at first: at
                // a quarter of the time it is halfway.
                if (m_key != null) // animate key - from below to the opened door
                {
                    SceneObject keyObj = m_key;
                    m_key = null;

                    InterpolateIntervalAction<Vector2D> repositionAction = new InterpolateIntervalAction<Vector2D>().
                        WithParameters(1000, keyObj.TransformModel.Position,
                            (doorSprite.TransformModel.WorldTransform.Position + doorSprite.TransformModel.Origin + new Vector2D(doorSprite.Size.Width * 0.15f, doorSprite.Size.Height * 0.5f )),
                            Vector2D.LinearInterpolation);

                    InterpolateIntervalAction<float> scaleAction = new InterpolateIntervalAction<float>().
                        WithParameters(1000, 1, 0.2f, MathHelper.LinearInterpolation);

                    repositionAction.ValueChange += (v => keyObj.TransformModel.Position = v);
                    repositionAction.TimeFunction = t => (float) Math.Sqrt(t);
                    scaleAction.ValueChange += (v => keyObj.TransformModel.Scale = new Vector2D(v, v));
                    scaleAction.TimeFunction = t => (float) Math.Sqrt(t);

                    animateKey = new ParallelInterval(repositionAction, scaleAction);
                    // The key is hidden at its destination; it is not disposed here but through
                    // the old scene or Destroy.
                    animateKey.Done += () => SetVisibility(keyObj, false);
                }

                // The door video comes from the all-rounds content manager because the old round's
                // manager is unloaded at the end of this sequence.
                VideoSceneObject openDoorVideo = new VideoSceneObject(gameCopy, m_allRoundsContentMngr);
                openDoorVideo.VideoName = _bonusPath + "/all_rounds/door.bik";
                openDoorVideo.Initialize();
                openDoorVideo.VideoPlayer.Loop = false;
                // _currRound has already been increased, so the creak sound of the new round
                // plays, for example "2_creak_door" when leaving round 1.
                openDoorVideo.VideoPlayer.Started += () => _soundManager.Play(_currRound + "_creak_door", false, false);

                openDoorVideo.TextureRenderer.StretchMode = StretchMode.Uniform;
                openDoorVideo.Size = new Size(doorPlaceholder.Size.Width, doorPlaceholder.Size.Height);

                AbstractIntervalAction openDoorAction = new VideoAction(openDoorVideo.VideoPlayer);
                openDoorAction.Beginning += () => SetVisibility(doorSprite, false);

                // Runs in order: the key flight if a key was shown, then the door video, then the
                // fade-out of the old scene.
                AddActivator(new ActionActivator(_rootScene.FramePulse, new SequenceInterval(animateKey != null
                    ? new AbstractIntervalAction[] { animateKey, openDoorAction, hidePrevAction }
                    : new[] { openDoorAction, hidePrevAction })), true);

                // The door video is attached to the old scene's door placeholder, so it goes away
                // with that scene when the fade-out ends.
                doorPlaceholder.AddChild(openDoorVideo);
            }
        }

        /// <summary>
        /// Sets uniform stretching on every item picture and pulse video present in the current
        /// scene, checking all ten item numbers; missing ids in 8-item rounds are skipped.
        /// </summary>
        private void SetDimensionSource()
        {
            for (int i = 0; i < SELECTION_ITEMS_COUNT; i++)
            {
                SpriteSceneObject pic = _mainScene.FindById<SpriteSceneObject>(string.Format(SELECTION_PIC_SPRITE_PATTERN, i + 1));
                if (pic != null)
                {
                    pic.NormalSpriteRenderer.StretchMode = StretchMode.Uniform;
                }

                VideoSceneObject vid = _mainScene.FindById<VideoSceneObject>(string.Format(PULSE_VIDEO_PATTERN, i + 1));
                if (vid != null)
                {
                    vid.TextureRenderer.StretchMode = StretchMode.Uniform;
                }
            }
        }

        private void UpdatePicksRemainingText()
        {
            // m_itemsLeft can drop below zero if picks come in after the count ran out, so
            // negative values are shown as "0".
            if (m_itemsLeft >= 0)
            {
                m_textPicksRemaining.TextRenderer.Text = m_itemsLeft + "";
            }
            else
            {
                m_textPicksRemaining.TextRenderer.Text = "0";
            }
        }

        /// <summary>
        /// Skipped after disposal because it is called through delayed actions; once the
        /// key-unlocks text is current it is kept, otherwise keep-picking shows while picks remain
        /// and all info text is hidden when none remain.
        /// </summary>
        private void UpdateInfoText()
        {
            if (!IsDisposed)
            {
                if (m_currInfoText != m_textKeyUnlocks)
                {
                    SetInfoText(m_itemsLeft > 0 ? m_textKeepPicking : null);
                }
            }
        }

        /// <summary>
        /// The picks-left text is refreshed with every total-win refresh, so every caller of
        /// UpdateTotalWinText updates both.
        /// </summary>
        protected override void UpdateTotalWinText()
        {
            base.UpdateTotalWinText();
            UpdatePicksRemainingText();
        }

        /// <summary>
        /// Picks a text scale by size: below 100 full size, below 1000 0.75, below 10000 0.6,
        /// otherwise 0.5; for example 2,500 uses 0.6, and a negative amount uses full size.
        /// </summary>
        private Vector2D GetScale(double number)
        {
            if (number < 100)
            {
                return m_textScales[0];
            }
            if (number < 1000)
            {
                return m_textScales[1];
            }
            if (number < 10000)
                return m_textScales[2];

            return m_textScales[3];
        }

        /// <summary>
        /// Only one info text is visible at a time; passing null hides the current one and leaves
        /// none showing.
        /// </summary>
        private void SetInfoText(SceneObject infoText)
        {
            if (m_currInfoText != null)
            {
                SetVisibility(m_currInfoText, false);
            }

            m_currInfoText = infoText;

            if (infoText != null)
                SetVisibility(infoText, true);
        }

        /// <summary>
        /// Releases this class's own objects (spark videos and the key video) before the base
        /// cleanup, then the sound manager; the fields set to null are not used after this.
        /// </summary>
        public override void Destroy()
        {
            foreach (var kvp in m_videosPlaying)
            {
                kvp.Value.Dispose();
            }

            m_videosPlaying.Clear();

            m_key?.Dispose();

            base.ClearPrevious(); // dispose 4'th round md

            base.Destroy();

            if (_soundManager != null)
            {
                _soundManager.Dispose();
                _soundManager = null;
            }

            m_allRoundsContentMngr = null;
            m_actionBuilder = null;
            m_videosPlaying = null;
            m_selectionsMade = null;
        }
    }
}
