/*
 * Runs a five-round pick game on one scene. BuildMainScene gathers each round's buttons, its hide
 * and keep object sets and its result texts, and hides everything that does not belong to the
 * current round. Start plays that round's music and the sitting angel and, on a restore, rebuilds
 * the fountains of earlier rounds. Each selection response disables input and builds one chained
 * action: the angel flies to the pick and back, the outpouring and fountain videos play, and the
 * values are revealed. After that the game either finishes or, on a win with rounds left, calls
 * GotoNextRound after a delay. _currRound is 1-based, and every per-round array is read at
 * _currRound - 1, so it must stay within 1..5.
 */
using static ZALVETIA.Machines.Shared.Utils;
using ZALVETIA.Machines.Shared;
using Evtero;
using Evtero.Actions.Interval;
using Evtero.Actions;
using Evtero.Content;
using Evtero.Input;
using Evtero.Resource.Scene.V1;
using Evtero.Scene.V1.Builders.V1;
using Evtero.Scene.V1.Widgets;
using Evtero.Scene.V1;
using Evtero.Scene.V2;
using Evtero.Video;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Slots.Common.Plugin;
using Slots.Common;
using Slots.Common.Screen;
using System;
using System.Collections.Generic;

namespace ZALVETIA.Machines.Minigame.MiniGame
{
    /// <summary>
    /// A minigame plugin whose round and selection counts are fixed here. All of its scene lookups
    /// depend on the object ids built from the patterns below.
    /// </summary>
    public class MiniGame2 : MiniGamePlugin
    {
        /// <summary>
        /// The new modifier hides base members with the same names. GetRoundsCount and
        /// GetSelectionsAvailable return these values, and both are 5.
        /// </summary>
        private new const int RoundsCount = 5;
        private new const int SelectionsCount = 5;
        /// <summary>
        /// Formatted with the 1-based round, so round 2 gives "fontain2.placeholder".
        /// </summary>
        private new const string PlaceholderFountainFillingPattern = "fontain{0}.placeholder";
        /// <summary>
        /// The filling video plays once, and the filled loop then repeats under the same
        /// placeholder. Both are formatted with the round number.
        /// </summary>
        private const string VideoFountainFillingPattern = "fontain_{0}.bik";
        private const string VideoFountainFilledPattern = "fontain_{0}_loop.bik";
        private const string VideoAngelFlyingPattern = "Angel_item_{0}.bik";
        /// <summary>
        /// GetOutpouringVideo picks between the win and lose patterns by result and round.
        /// </summary>
        private const string VideoAngelWinPattern = "Angel_item_win_{0}.bik";
        private const string VideoAngelLosingPattern = "Angel_item_lose_{0}.bik";
        private const string VideoAngelLostName = "angel_sorrow_fly.bik";
        /// <summary>
        /// Used only when a round-5 pick loses.
        /// </summary>
        private const string VideoAngelLostRound5Name = "angel_sorrow_fly_5.bik";
        private SceneObject m_mainSceneContainer;
        private SceneObject m_angelPlaceholder;
        /// <summary>
        /// Snapshot of the placeholder's transform, taken after the sitting video was attached. It
        /// is restored after every won round so the next flight tweens start from the same pose.
        /// </summary>
        private GeometricState m_angelPlachldrRefState;
        private VideoSceneObject m_angelSittingVideo;
        private VideoSceneObject m_angelFlyingVideo;
        private readonly ActionBuilder m_actionBuilder;
        private Animation m_animAppear;
        private Animation m_animDisappear;
        private Animation m_animDim;
        private Animation m_animTextSelected;
        private Animation m_animTextNotSelected;
        private readonly string m_roundPath;
        /// <summary>
        /// All three arrays are indexed by round - 1 and filled in BuildMainScene. A hide set is
        /// visible only during its own round, while a keep set stays visible from its round onward.
        /// Round 1's keep set stays empty.
        /// </summary>
        private readonly List<SceneObject>[] m_roundsButtons = new List<SceneObject>[RoundsCount];
        private readonly List<SceneObject>[] m_roundsObjectsToHide = new List<SceneObject>[RoundsCount];
        private readonly List<SceneObject>[] m_roundsObjectsToKeep = new List<SceneObject>[RoundsCount];
        /// <summary>
        /// Indexed by the zero-based selection, not by round. The capacity of RoundsCount works
        /// only because both counts are 5.
        /// </summary>
        private readonly List<BitmapTextSceneObject> m_textsUnselected = new List<BitmapTextSceneObject>(RoundsCount);
        private readonly List<SceneObject> m_textsUnselectedCollect = new List<SceneObject>(RoundsCount);
        /// <summary>
        /// Indexed by round - 1. This is the text shown for the picked item when that round's pick
        /// loses.
        /// </summary>
        private readonly SceneObject[] m_textsSelectedCollect = new SceneObject[RoundsCount];
        private readonly BitmapTextSceneObject[] m_textsSelected = new BitmapTextSceneObject[RoundsCount];


        /// <summary>
        /// Because the base constructor runs first, _bonusPath already holds the base's value when
        /// the round path is built here.
        /// </summary>
        public MiniGame2(IGameService gameService, MinigameStartParams startParams, IDispatcher dispatcher, SlotsGame game, IContentManager commonContentManager)
            : base(1, 2, gameService, startParams, dispatcher, game, commonContentManager)
        {
            m_actionBuilder = new ActionBuilder();
            m_roundPath = _bonusPath + "/round/";
        }

        protected override string GetRoundPath()
        {
            return m_roundPath;
        }

        private int GetRoundsCount()
        {
            return RoundsCount;
        }

        /// <summary>
        /// Ignores the round, so every round offers 5 picks.
        /// </summary>
        protected override int GetSelectionsAvailable(int forRound)
        {
            return SelectionsCount;
        }

        /// <summary>
        /// forRound is 1-based. For example, round 3 with zero-based selection 0 looks up
        /// "goblet1.button". Any other round returns null, and string.Format throws
        /// ArgumentNullException for a null format, so callers must pass 1..5.
        /// </summary>
        protected override string GetSelectionsPattern(int forRound)
        {
            switch (forRound)
            {
                case 1:
                    return "grape{0}.button";
                case 2:
                    return "cup{0}.button";
                case 3:
                    return "goblet{0}.button";
                case 4:
                    return "vase{0}.button";
                case 5:
                    return "bag{0}.button";
                default:
                    return null;
            }
        }

        /// <summary>
        /// When the start message already carries a nonzero levelAmount, its recorded userSelection
        /// is replayed through OnSelectionResponse, so the result sequence plays at once. This
        /// needs the scene objects from base.Create to exist first.
        /// </summary>
        public override void Create()
        {
            base.Create();
            if (_bonusStartGameMessage != null && _bonusStartGameMessage.levelAmount != 0d)
            {
                OnSelectionResponse(_bonusStartGameMessage, _bonusStartGameMessage.userSelection);
            }
        }

        /// <summary>
        /// Builds the base scene, then gathers and hides the per-round objects and creates the two
        /// reused angel videos. It also loads the five shared tweens that OnSelectionResponse
        /// applies.
        /// </summary>
        protected override SceneObject BuildMainScene()
        {
            const int roundsCount = RoundsCount;
            const int selectionsCount = SelectionsCount;

            var res = base.BuildMainScene();

            var curRoundPath = m_roundPath;

            var container = m_mainSceneContainer = res.FindById<SceneObject>("container");

            var roundsButtons = m_roundsButtons;
            var roundsObjectsToHide = m_roundsObjectsToHide;
            var roundsObjectsToKeep = m_roundsObjectsToKeep;
            var textsSelected = m_textsSelected;
            var textsSelectedCollect = m_textsSelectedCollect;

            //extract selectables, hide them, register controls, and get references to the texts that show results for selectable at each round
            {
                // Read once for the current round but used for every round's loop. This is correct
                // because the count is the same for all rounds.
                var selectablesCountForCurrRound = GetSelectionsAvailable(_currRound);

                for (int i = 0; i < roundsCount; i++)
                {
                    var round = i + 1;
                    roundsObjectsToHide[i] = new List<SceneObject>();
                    roundsObjectsToKeep[i] = new List<SceneObject>();
                    var buttons = roundsButtons[i] = new List<SceneObject>();
                    var namePattern = GetSelectionsPattern(round);

                    for (int j = 0; j < selectablesCountForCurrRound; j++)
                    {
                        // Button ids are 1-based, so j = 0 finds "grape1.button" in round 1. The
                        // copy into choise gives each handler its own index. Capturing j directly
                        // would make every handler report 5, the value j has after the loop.
                        var button = (Button)container.FindById(string.Format(namePattern, j + 1));
                        var choise = j;
                        button.Up += (b, t1, t2) => OnItemSelected(choise);
                        // Only the current round's buttons stay visible. Other rounds' buttons are
                        // shown later by GotoNextRound.
                        if (round != _currRound)
                            SetVisibility(button, false);
                        buttons.Add(button);
                    }

                    // For round 3, these ids are "3selected.text" and
                    // "3collectselected.textsprite". Both start hidden and are revealed only when
                    // that round's result plays.
                    var selectedText = container.FindById<BitmapTextSceneObject>(string.Format("{0}selected.text", round));
                    SetVisibility(selectedText, false);
                    textsSelected[i] = selectedText;

                    var selectedCollectText = container.FindById<SceneObject>(string.Format("{0}collectselected.textsprite", round));
                    SetVisibility(selectedCollectText, false);
                    textsSelectedCollect[i] = selectedCollectText;
                }

                // With _currRound = 1, this is index 0, the grape buttons. OnSelectionResponse
                // indexes this list with the server's selection.
                _selectionControls = roundsButtons[_currRound - 1];
            }

            //extract scene objects, hide them, register hide and keep sets for each round
            {
                // Every round has three objects to hide. Rounds 2 to 5 also add two objects that
                // stay once reached, and round 1 has none of these.
                var hideSetForTheRound1 = roundsObjectsToHide[0];
                hideSetForTheRound1.Add(container.FindById<SceneObject>("pan.sprite"));
                hideSetForTheRound1.Add(container.FindById<SceneObject>("textfield1.textsprite"));
                hideSetForTheRound1.Add(container.FindById<SceneObject>("selectgrapes.textsprite"));

                var hideSetForTheRound2 = roundsObjectsToHide[1];
                hideSetForTheRound2.Add(container.FindById<SceneObject>("aphine.sprite"));
                hideSetForTheRound2.Add(container.FindById<SceneObject>("textfield2.textsprite"));
                hideSetForTheRound2.Add(container.FindById<SceneObject>("selectchalis.textsprite"));

                var keepSetForTheRound2 = roundsObjectsToKeep[1];
                keepSetForTheRound2.Add(container.FindById<SceneObject>("level2selected.textsprite"));
                keepSetForTheRound2.Add(container.FindById<SceneObject>("selected2.sprite"));

                var hideSetForTheRound3 = roundsObjectsToHide[2];
                hideSetForTheRound3.Add(container.FindById<SceneObject>("bachus.sprite"));
                hideSetForTheRound3.Add(container.FindById<SceneObject>("textfield3.textsprite"));
                hideSetForTheRound3.Add(container.FindById<SceneObject>("choosegrail.textsprite"));

                var keepSetForTheRound3 = roundsObjectsToKeep[2];
                keepSetForTheRound3.Add(container.FindById<SceneObject>("level3selected.textsprite"));
                keepSetForTheRound3.Add(container.FindById<SceneObject>("selected3.sprite"));

                var hideSetForTheRound4 = roundsObjectsToHide[3];
                hideSetForTheRound4.Add(container.FindById<SceneObject>("blond.sprite"));
                hideSetForTheRound4.Add(container.FindById<SceneObject>("textfield4.textsprite"));
                hideSetForTheRound4.Add(container.FindById<SceneObject>("pickchalice.textsprite"));

                var keepSetForTheRound4 = roundsObjectsToKeep[3];
                keepSetForTheRound4.Add(container.FindById<SceneObject>("level4selected.textsprite"));
                keepSetForTheRound4.Add(container.FindById<SceneObject>("selected4.sprite"));

                var hideSetForTheRound5 = roundsObjectsToHide[4];
                hideSetForTheRound5.Add(container.FindById<SceneObject>("zeus.sprite"));
                hideSetForTheRound5.Add(container.FindById<SceneObject>("textfield5.textsprite"));
                hideSetForTheRound5.Add(container.FindById<SceneObject>("selectbag.textsprite"));

                var keepSetForTheRound5 = roundsObjectsToKeep[4];
                keepSetForTheRound5.Add(container.FindById<SceneObject>("level5selected.textsprite"));
                keepSetForTheRound5.Add(container.FindById<SceneObject>("selected5.sprite"));
            }

            //extract collect-(not-)selected scene objects, hide
            {
                // Slots 1..5 map to "{i}.text" and "{i}collect.textsprite", stored at i - 1. This
                // matches the zero-based selection index used when revealing the picks that were
                // not taken.
                var textsUnselectedCollect = m_textsUnselectedCollect;
                var textsUnselected = m_textsUnselected;

                for (var i = 1; i <= selectionsCount; i++)
                {
                    var bmpTextSO = container.FindById<BitmapTextSceneObject>(string.Format("{0}.text", i));
                    SetVisibility(bmpTextSO, false);
                    textsUnselected.Add(bmpTextSO);

                    var textSpriteSO = container.FindById<SceneObject>(string.Format("{0}collect.textsprite", i));
                    SetVisibility(textSpriteSO, false);
                    textsUnselectedCollect.Add(textSpriteSO);
                }
            }

            // With _currRound = 3, the keep sets of rounds 4 and 5 are hidden while those of
            // rounds 1 and 2 stay visible. The hide sets of rounds 1, 2, 4 and 5 are hidden,
            // leaving only round 3's shown.
            for (var round = 1; round <= roundsCount; round++)
            {
                if (round >= _currRound + 1)
                {
                    foreach (var so in roundsObjectsToKeep[round - 1])
                        SetVisibility(so, false);
                }

                if (round != _currRound)
                {
                    foreach (var so in roundsObjectsToHide[round - 1])
                        SetVisibility(so, false);
                }
            }

            // A looping flight video shown while the angel flies to the chosen item. It is created
            // once and re-added to the placeholder on each response.
            m_angelFlyingVideo = new VideoSceneObject(_game, _roundContentManager)
            {
                VideoName = m_roundPath + "angel_flying.bik"
            };
            m_angelFlyingVideo.Initialize();
            m_angelFlyingVideo.VideoPlayer.Loop = true;
            m_angelFlyingVideo.RenderStates.BlendState = _game.RenderSupport.BlendStatesManager.NonPremultAlphaBlend;

            m_angelSittingVideo = new VideoSceneObject(_game, _roundContentManager)
            {
                VideoName = m_roundPath + "angel_sitting.bik"
            };
            m_angelSittingVideo.Initialize();
            m_angelSittingVideo.VideoPlayer.Loop = true;
            m_angelSittingVideo.RenderStates.BlendState = _game.RenderSupport.BlendStatesManager.NonPremultAlphaBlend;

            //other
            m_angelPlaceholder = container.FindById<SceneObject>("angel.placeholder");
            // Attached to the placeholder so it moves with that node's tweens. The state backup is
            // taken after this so the restore keeps the same pose.
            m_angelPlaceholder.AddChild(m_angelSittingVideo);
            m_angelPlachldrRefState = Utils.BackupState(m_angelPlaceholder);

            // Each tween file loads as an array, and only its first animation is used.
            m_animTextSelected = _roundContentManager.Load<Animation[]>(curRoundPath + "text_selected.tween")[0];
            m_animTextNotSelected = _roundContentManager.Load<Animation[]>(curRoundPath + "text_not_selected.tween")[0];
            m_animDim = _roundContentManager.Load<Animation[]>(curRoundPath + "dim.tween")[0];
            m_animAppear = _roundContentManager.Load<Animation[]>(curRoundPath + "appear.tween")[0];
            m_animDisappear = _roundContentManager.Load<Animation[]>(curRoundPath + "disappear.tween")[0];

            return res;
        }

        /// <summary>
        /// Music is keyed by round, so round 2 plays "bg_music2" on loop.
        /// </summary>
        public override void Start()
        {
            _soundManager.Play("bg_music" + _currRound, true);

            m_angelSittingVideo.VideoPlayer.Start(0);

            if (_startParams.IsRestored)
            {
                // With _currRound = 3, this recreates and starts the filled loops for rounds 1 and
                // 2 only. The current round's fountain fills only when its pick wins.
                for (var i = 1; i < _currRound; i++) //for last round no fountains should exist yet
                {
                    var video = GetFountainFilledVideo(_roundContentManager, i);
                    GetFountainFilledPlaceholder(m_mainSceneContainer, i).AddChild(video);
                    video.VideoPlayer.Start(0); //filled and looping
                }
            }
        }

        /// <summary>
        /// Advances to the next round after a won pick. It runs through a delayed action, hence the
        /// disposal check. It swaps the visible round objects and buttons, switches the music and
        /// re-enables input.
        /// </summary>
        private void GotoNextRound()
        {
            if (IsDisposed)
                return;

            // After the increment, _currRound - 2 is the finished round's index, used for the
            // first hide set below.
            _currRound++;
            _cheatOnNextSelection = false;

            Log.Debug("GotoNextRound: curr round = " + _currRound);

            UpdateTotalWinText();

            //stage change
            foreach (var so in m_roundsObjectsToHide[_currRound - 2])
            {
                SetVisibility(so, false);
            }

            // _selectionControls still holds the finished round's buttons at this point, so they
            // are hidden before being replaced below.
            foreach (var it in _selectionControls)
            {
                SetVisibility(it, false);
            }

            // Clears every value text revealed in the finished round. This covers both picked and
            // unpicked, and collect and number forms.
            foreach (var item in m_textsUnselectedCollect)
            {
                SetVisibility(item, false);
            }

            foreach (var item in m_textsUnselected)
            {
                SetVisibility(item, false);
            }

            foreach (var item in m_textsSelectedCollect)
            {
                SetVisibility(item, false);
            }

            foreach (var item in m_textsSelected)
            {
                SetVisibility(item, false);
            }

            // Moving to round 3 shows round 3's hide and keep sets. Round 2's keep set is left
            // visible, because keep sets accumulate across rounds.
            foreach (var so in m_roundsObjectsToHide[_currRound - 1])
            {
                SetVisibility(so, true);
            }

            foreach (var so in m_roundsObjectsToKeep[_currRound - 1])
            {
                SetVisibility(so, true);
            }

            _selectionControls = m_roundsButtons[_currRound - 1];

            foreach (var it in _selectionControls)
            {
                SetVisibility(it, true);
            }

            // The new round's music starts before the previous round's track is stopped.
            if (_soundManager != null)
            {
                _soundManager.Play("bg_music" + _currRound, true);
                _soundManager.Stop("bg_music" + (_currRound - 1));
            }

            // Reverses the EnableControls(false) made at the start of OnSelectionResponse.
            EnableControls(true);
        }

        /// <summary>
        /// Plays one pick's result as a single chained action. The angel flies to the pick, flies
        /// back carrying it, and the outpouring and fountain or lightning videos play. The picked
        /// value is shown, then the other picks are revealed and dimmed. Finally the game ends, or
        /// the angel resets and the next round follows. Video objects are created per call and
        /// removed in their Done handlers.
        /// </summary>
        protected override void OnSelectionResponse(BonusLevelResponse response, int localSelection)
        {
            // Input stays off until GotoNextRound re-enables it, or for the rest of the game when
            // finishing.
            EnableControls(false);

            var container = m_mainSceneContainer;
            var cm = _roundContentManager;
            var fullResPath = m_roundPath;
            var selection = response.userSelection;
            var resultAmount = response.levelAmount;
            // A zero levelAmount counts as a loss. A win in round 4 gives hasNext = true, while a
            // win in round 5 or any loss gives false.
            bool isWinning = resultAmount != 0;
            bool hasNext = isWinning && _currRound < GetRoundsCount();
            // The running total is taken from the response before any animation, and
            // UpdateTotalWinText later displays it.
            _totalWin2 = response.amount;

            // A selection index outside the current buttons ends the game through a close request,
            // with no animation.
            if (selection >= _selectionControls.Count)
            {
                FireCloseRequest(new CloseRequestEventArgs(null));
                return;
            }

            // This item is hidden when the angel reaches it, in the Done handler of the flight to
            // the empty item.
            var objSelected = _selectionControls[selection];

            //animate flying there and back again placeholder

            //-> flying for empty
            var md_animFlyingToEmpty = Utils.BuildAction(m_angelPlaceholder, GetFlyingEmptyAnimation(cm, selection), m_actionBuilder, _game);
            //flying for empty begin
            md_animFlyingToEmpty.Beginning += () =>
            {
                //show flying, hide sitting
                SetVisibility(m_angelSittingVideo, false);

                // These debug lines log the thread id around posting the flight video's start
                // through _dispatcher to the game thread.
                var typeName = GetType().FullName;
                const string name = "MiniGame2.OnSelectionResponse()";
                Log.Debug(string.Format("Lock debug: type = {0}. Method name = {1}. Entering SynchronizationContext.Send(), going to UI thread. Current thread ID = {2}", typeName, name, Environment.CurrentManagedThreadId));
                {
                    _dispatcher.ToGameThreadAsync(() =>
                    {
                        Log.Debug(string.Format("Lock debug: type = {0}. Method name = {1}. SynchronizationContext.Send() started. Current thread ID = {2}", typeName, name, Environment.CurrentManagedThreadId));
                        m_angelFlyingVideo.VideoPlayer.Start(0);
                        Log.Debug(string.Format("Lock debug: type = {0}. Method name = {1}. SynchronizationContext.Send() finished. Current thread ID = {2}", typeName, name, Environment.CurrentManagedThreadId));
                    });
                }
                Log.Debug(string.Format("Lock debug: type = {0}. Method name = {1}. Exited SynchronizationContext.Send(). Current thread ID = {2}", typeName, name, Environment.CurrentManagedThreadId));
            };
            //flying for empty end
            md_animFlyingToEmpty.Done += () =>
            {
                // The picked item vanishes as the angel takes it, and the flight video is taken
                // off the scene.
                SetVisibility(objSelected, false);
                RemoveFromMainScene(m_angelFlyingVideo, true);
            };
            // Added before the sequence runs so the video is already parented to the moving
            // placeholder when its Beginning handler starts it.
            m_angelPlaceholder.AddChild(m_angelFlyingVideo);

            //-> flying for full
            var flyingFullVideo = GetFlyingFullVideo(cm);
            // The return flight tween depends on both the selection and the current round.
            var md_animFlyingToFull = Utils.BuildAction(m_angelPlaceholder, GetFlyingFullAnimation(cm, selection), m_actionBuilder, _game);
            //flying for full begin
            md_animFlyingToFull.Beginning += () =>
            {
                flyingFullVideo.VideoPlayer.Start(0);
            };
            //flying for full end
            md_animFlyingToFull.Done += () =>
            {
                // Only hidden, not removed. On a win it is shown again after the outpouring and
                // later faded out by removeEmptyVideo.
                SetVisibility(flyingFullVideo, false);
            };
            m_angelPlaceholder.AddChild(flyingFullVideo);

            //-> flying for full + losing
            VideoSceneObject lostVideo = null;
            // A loss adds a looping video that starts when the outpouring ends, and round 5 uses
            // its own file.
            if (!isWinning)
            {
                lostVideo = new VideoSceneObject(_game, cm);
                lostVideo.VideoName = fullResPath + (_currRound == 5 ? VideoAngelLostRound5Name : VideoAngelLostName);
                lostVideo.Initialize();
                lostVideo.VideoPlayer.Loop = true;
                lostVideo.RenderStates.BlendState = _game.RenderSupport.BlendStatesManager.NonPremultAlphaBlend;
                m_angelPlaceholder.AddChild(lostVideo);
            }

            // The video left on the angel after the outpouring. It is used only in the next-round
            // branch, which requires a win, so a null lostVideo never reaches it.
            var lastVideoToRemove = isWinning ? flyingFullVideo : lostVideo;

            //-> outpouring for full or losing 
            var outpouringVideo = GetOutpouringVideo(cm, isWinning);
            //outpouring for full or losing start
            outpouringVideo.VideoPlayer.Started += () =>
            {
                // The win or lose sound is tied to the moment the outpouring video starts.
                _soundManager.Play(isWinning ? "item_win" : "item_lose");
            };
            //outpouring for full or losing end
            outpouringVideo.VideoPlayer.Done += () =>
            {
                // After the outpouring, a win re-shows the flight video hidden at the end of the
                // return flight, while a loss starts the lost loop instead.
                RemoveFromMainScene(outpouringVideo, true);
                //for losing - lost video
                if (lostVideo == null)
                {
                    SetVisibility(flyingFullVideo, true);
                    return;
                }

                lostVideo.VideoPlayer.Start(0);
            };
            m_angelPlaceholder.AddChild(outpouringVideo);

            //fill animationsQueue

            var outpouringDependantAnimations = new List<AbstractIntervalAction>(4);

            // The step run right after the angel's return. Its shape depends on the round and on
            // the result.
            AbstractIntervalAction outpouringPlusFountainFilling;

            //round 5
            if (_currRound == 5)
            {
                //-> lightning
                var lightningVideo = new VideoSceneObject(_game, cm);
                // In round 5, the outpouring, the lightning and the result video run strictly one
                // after another. The result video is either the round-5 fountain filling or
                // "5_lose.bik".
                lightningVideo.VideoName = fullResPath + "5_lightning.bik";
                lightningVideo.Initialize();
                lightningVideo.VideoPlayer.Loop = false;
                lightningVideo.VideoPlayer.Done += () =>
                {
                    RemoveFromMainScene(lightningVideo, true);
                };
                lightningVideo.VideoPlayer.Started += () =>
                {
                    _soundManager.Play(isWinning ? "lightning_win" : "lightning_lose");
                };

                //-> loosing / fountain filling
                var resultVideo = new VideoSceneObject(_game, cm);
                resultVideo.VideoName = fullResPath + (isWinning ? string.Format(VideoFountainFillingPattern, _currRound) : "5_lose.bik");
                resultVideo.Initialize();
                resultVideo.VideoPlayer.Loop = false;
                resultVideo.VideoPlayer.Done += () =>
                {
                    RemoveFromMainScene(resultVideo, true);
                };

                SceneObject fountainVideoPlaceholder;

                //-> loosing / fountain filling
                if (isWinning)
                {
                    // On a win, the result video goes under the water placeholder, and the filled
                    // loop there starts only when the filling ends.
                    fountainVideoPlaceholder = container.FindById<SceneObject>("water.placeholder");

                    var fontainFilledVideo = GetFountainFilledVideo(cm, _currRound);
                    fountainVideoPlaceholder.AddChild(fontainFilledVideo);

                    resultVideo.VideoPlayer.Done += () =>
                    {
                        fontainFilledVideo.VideoPlayer.Start(0);
                    };
                }
                else
                {
                    // On a loss, the lose video goes under a separate placeholder, and no filled
                    // loop is added.
                    fountainVideoPlaceholder = container.FindById<SceneObject>("fontanpiece.placeholder");
                }

                // Both videos are parented here before the sequence below plays them in order.
                container.FindById<SceneObject>("lightning.placeholder").AddChild(lightningVideo);
                fountainVideoPlaceholder.AddChild(resultVideo);


                //lightning + fountain
                outpouringPlusFountainFilling = new SequenceInterval(new VideoAction(outpouringVideo.VideoPlayer), new VideoAction(lightningVideo.VideoPlayer), new VideoAction(resultVideo.VideoPlayer));
            }
            else
            {
                // In rounds 1 to 4, a win plays the outpouring and the fountain filling side by
                // side, while a loss plays the outpouring alone.
                if (isWinning)
                {
                    var fountainPlaceholder = GetFountainFilledPlaceholder(container, _currRound);

                    var fillingFountainVideo = new VideoSceneObject(_game, cm);
                    fillingFountainVideo.VideoName = fullResPath + string.Format(VideoFountainFillingPattern, _currRound);
                    fillingFountainVideo.Initialize();
                    fillingFountainVideo.VideoPlayer.Loop = false;

                    //Before the end of the filling, put the new filled loop on scene
                    var fontainFilledVideo = GetFountainFilledVideo(cm, _currRound);
                    // The filled loop is already on the scene but idle. When the filling ends, the
                    // filling video is removed and the loop starts, so the fountain stays filled.
                    fillingFountainVideo.VideoPlayer.Done += () =>
                    {
                        RemoveFromMainScene(fillingFountainVideo, true);
                        fontainFilledVideo.VideoPlayer.Start(0);
                    };

                    fountainPlaceholder.AddChild(fillingFountainVideo);
                    fountainPlaceholder.AddChild(fontainFilledVideo);

                    //outpouring + fountain filling
                    outpouringPlusFountainFilling = new ParallelInterval(new VideoAction(outpouringVideo.VideoPlayer), new VideoAction(fillingFountainVideo.VideoPlayer));
                }
                else
                {
                    outpouringPlusFountainFilling = new VideoAction(outpouringVideo.VideoPlayer);
                }
            }

            // Rounds 3 to 5 add one extra angel tween to the group that runs after the picked
            // value is shown.
            if (_currRound > 2)
            {
                //-> Show angel 5 animation?
                var md_anim5 = _roundContentManager.Load<Animation[]>(m_roundPath + "angel_round5.tween")[0];

                var md = Utils.BuildAction(m_angelPlaceholder, md_anim5, m_actionBuilder, _game);

                outpouringDependantAnimations.Add(md);
            }

            //show text selected?
            SceneObject textSelected;
            // A win writes the comma-separated amount into the round's selected text and keeps it
            // hidden until its tween begins. A loss uses the round's collect sprite instead.
            if (isWinning)
            {
                textSelected = m_textsSelected[_currRound - 1];
                SetVisibility(textSelected, false);
                ((BitmapTextSceneObject)textSelected).TextRenderer.Text = StringFormater.StringSeparatedByCommaFromNumber(resultAmount);
            }
            else
            {
                textSelected = m_textsSelectedCollect[_currRound - 1];
            }

            var md_TextSelected = Utils.BuildAction(textSelected, m_animTextSelected, m_actionBuilder, _game);
            md_TextSelected.Beginning += () =>
            {
                SetVisibility(textSelected, true);
            };
            // The total win display refreshes once the picked value's tween completes.
            md_TextSelected.Done += UpdateTotalWinText;

            //dim, show wrong selections
            for (var i = 0; i < _selectionControls.Count; i++)
            {
                // Every index other than the pick is revealed. response.icons[i] is the value that
                // sat there, so icons needs at least as many entries as there are buttons.
                if (i != selection)
                {
                    var cell = (int)response.icons[i];

                    SceneObject notSelected;
                    // A zero value shows the collect sprite. A nonzero value shows the
                    // comma-separated number, scaled by GetScale.
                    if (cell == 0)
                    {
                        notSelected = m_textsUnselectedCollect[i];
                    }
                    else
                    {
                        var bmptext = m_textsUnselected[i];
                        bmptext.TextRenderer.Text = StringFormater.StringSeparatedByCommaFromNumber(cell);
                        bmptext.TransformModel.Scale = GetScale(cell);
                        notSelected = bmptext;
                    }

                    var md_empty = Utils.BuildAction(notSelected, m_animTextNotSelected, m_actionBuilder, _game);
                    md_empty.Beginning += () =>
                    {
                        SetVisibility(notSelected, true);
                    };


                    // Each revealed text and the dimming of its button run together. Every such
                    // pair joins the group that plays last.
                    var md_dim = Utils.BuildAction(_selectionControls[i], m_animDim, m_actionBuilder, _game);
                    outpouringDependantAnimations.Add(new ParallelInterval(md_empty, md_dim));
                }
            }

            // When finishing, the steps run in order: flight out, flight back, outpouring step,
            // picked value, then the reveals. Finish is called with 2000 when they are done.
            if (!hasNext) //finishing
            {
                var sequence = new SequenceInterval(md_animFlyingToEmpty, md_animFlyingToFull, outpouringPlusFountainFilling, new ParallelInterval(md_TextSelected), new ParallelInterval(outpouringDependantAnimations));

                sequence.Done += () => Finish(new FinishResult(response.totalWin, response.totalbet, isWinning, true), 2000);

                AddActivator(new ActionActivator(_game.FramePulse, sequence), true);

            }
            else //next round
            {
                // Before the next round, the video left on the angel fades out and is removed. The
                // placeholder pose is then restored and the sitting angel fades back in.
                // GotoNextRound runs 2000 later.
                var removeEmptyVideo = Utils.BuildAction(lastVideoToRemove, m_animDisappear, m_actionBuilder, _game);
                removeEmptyVideo.Done += () =>
                {
                    RemoveFromMainScene(lastVideoToRemove, true);
                    Utils.RestoreState(m_angelPlaceholder, m_angelPlachldrRefState);
                };

                var appearSitting = Utils.BuildAction(m_angelSittingVideo, m_animAppear, m_actionBuilder, _game);
                appearSitting.Beginning += () =>
                {
                    SetVisibility(m_angelSittingVideo, true);
                };

                var sequence = new SequenceInterval(md_animFlyingToEmpty, md_animFlyingToFull, outpouringPlusFountainFilling, md_TextSelected, new ParallelInterval(outpouringDependantAnimations), removeEmptyVideo, appearSitting);
                sequence.Done += () => this.BuildDelayedAction(GotoNextRound, 2000);

                AddActivator(new ActionActivator(_game.FramePulse, sequence), true);
            }
        }

        /// <summary>
        /// Sets the round and total from a restore message. A bonusLevel of 0 becomes round 1, and
        /// any other value is used as the round, so 3 resumes at round 3.
        /// </summary>
        protected override void HandleRestore(BonusLevelResponse bonusStartGameMessage)
        {
            if ((int)bonusStartGameMessage.bonusLevel == 0)
            {
                _currRound = 1;
            }
            else
            {
                _currRound = (int)bonusStartGameMessage.bonusLevel;
            }

            _totalWin2 = bonusStartGameMessage.amount;
        }

        /// <summary>
        /// toSelection is zero-based, so 2 loads "flying_empty3.tween".
        /// </summary>
        private Animation GetFlyingEmptyAnimation(IContentManager cm, int toSelection)
        {
            return cm.Load<Animation[]>(m_roundPath + $"flying_empty{(toSelection + 1)}.tween")[0];
        }

        /// <summary>
        /// The file name combines the 1-based selection with the current round.
        /// </summary>
        private Animation GetFlyingFullAnimation(IContentManager cm, int fromSelection)
        {
            return cm.Load<Animation[]>(m_roundPath + $"flying_full{(fromSelection + 1)} ---) {_currRound}.tween")[0];
        }

        /// <summary>
        /// A looping video of the angel carrying the item, named by round, so round 2 gives
        /// "Angel_item_2.bik". A new object is returned on every call.
        /// </summary>
        private VideoSceneObject GetFlyingFullVideo(IContentManager cm)
        {
            var video = new VideoSceneObject(_game, cm)
            {
                VideoName = m_roundPath + string.Format(VideoAngelFlyingPattern, _currRound)
            };
            video.Initialize();
            video.RenderStates.BlendState = _game.RenderSupport.BlendStatesManager.NonPremultAlphaBlend;
            video.VideoPlayer.Loop = true;
            return video;
        }

        /// <summary>
        /// Round 5 always loads the win outpouring, whatever the result. A round-5 loss is shown by
        /// the lightning and "5_lose.bik" built in OnSelectionResponse.
        /// </summary>
        private VideoSceneObject GetOutpouringVideo(IContentManager cm, bool isWinning)
        {
            var video = new VideoSceneObject(_game, cm);
            if (_currRound != 5)
            {
                video.VideoName = m_roundPath + string.Format(isWinning ? VideoAngelWinPattern : VideoAngelLosingPattern, _currRound);
            }
            else //currRound == 5
            {
                //Only win animation! No losing animation is set!
                video.VideoName = m_roundPath + string.Format(VideoAngelWinPattern, _currRound);
            }
            video.Initialize();
            video.RenderStates.BlendState = _game.RenderSupport.BlendStatesManager.NonPremultAlphaBlend;
            video.VideoPlayer.Loop = false;
            return video;
        }

        /// <summary>
        /// forRound is 1-based and selects the fountain placeholder of that round.
        /// </summary>
        private SceneObject GetFountainFilledPlaceholder(SceneObject scene, int forRound)
        {
            return scene.FindById<SceneObject>(string.Format(PlaceholderFountainFillingPattern, forRound));
        }

        /// <summary>
        /// Returns an initialized looping video that is not yet playing. Callers add it to a
        /// placeholder and start it.
        /// </summary>
        private VideoSceneObject GetFountainFilledVideo(IContentManager cm, int forRound)
        {
            var video = new VideoSceneObject(_game, cm)
            {
                VideoName = m_roundPath + string.Format(VideoFountainFilledPattern, forRound)
            };
            video.Initialize();
            video.VideoPlayer.Loop = true;
            return video;
        }

        /// <summary>
        /// Left empty because BuildMainScene collects the buttons and assigns _selectionControls
        /// itself.
        /// </summary>
        protected override void FillSelectionControls(SceneObject scene)
        {
        }
    }
}
