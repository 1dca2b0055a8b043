/*
 * Runs a five-round pick bonus on a grid of 12 buttons and tracks progress on a map scene that
 * sits alongside the per-round main scene. Each pick goes through OnItemSelected to the server.
 * ProcessResponse then builds a reveal with BuildShowDownAnimation: a value of 0 is a map, a
 * positive value is coins and a negative value is keys. When the response carries the hidden
 * prizes the round ends, and GoToNextRound rebuilds the main scene and sets the next multiplier
 * from the maps found. On restore, Create replays the stored levels and picks as one action
 * sequence, which Start then runs.
 */
using System;
using Slots.Common;
using Slots.Common.Screen;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Slots.Common.Plugin;

using Evtero;
using Evtero.Input;
using Evtero.Content;
using Evtero.Resource.Scene.V1;

using Evtero.Scene.V1.Widgets;
using Evtero.Scene.V1.Builders.V1;

using Evtero.Scene.V2;

using Evtero.Actions;
using Evtero.Actions.Interval;

using Evtero.Components;

using ZALVETIA.Machines;
using ZALVETIA.Machines.Shared;

using static Evtero.Components.GameComponent;

namespace ZALVETIA.Machines.Minigame.MiniGame
{
    public class MiniGame12 : SmartMiniGamePlugin
    {
        // count of selections
        const int SELECTION_COUNT = 12;

        // pattern
        const string SELECTION_PATTERN = "item{0}";

        /// <summary>
        /// Picks left in the current round, shown in the picks text: 5 in round 1, 3 in the middle
        /// rounds, and the key count in the final round (see ResetRoundCounters).
        /// </summary>
        int m_totalSelectionsAvailable;
        /// <summary>
        /// Maps found in the current round. Each zero-value pick increments it while the reveal is
        /// built, GoToNextRound turns it into the next multiplier, and ResetRoundCounters zeroes
        /// it.
        /// </summary>
        int m_mapsCounter;

        /// <summary>
        /// Divisor for displayed coin values and round totals. It is 1 unless the previous round
        /// found more than one map; for example, 3 maps give a multiplier of 3.
        /// </summary>
        int m_multiplier = 1;
        /// <summary>
        /// Number of keys collected; keys key0 up to key{m_keysCounter-1} on the map are shown. In
        /// the final round each pick removes one, and ResetRoundCounters uses the count as that
        /// round's number of picks.
        /// </summary>
        int m_keysCounter;

        /// <summary>
        /// Positions picked in the current round. They are excluded from the dimmed reveal of
        /// hidden prizes and summed for the round win, and the list is cleared in GoToNextRound.
        /// </summary>
        readonly List<int> m_localSelectionsMade = new List<int>();

        // action on the background video objects
        ActionActivator m_startSceneActivator;
        /// <summary>
        /// Plays the replayed restore sequence; it is built in Create and started in Start, and
        /// only when the game is restored.
        /// </summary>
        ActionActivator m_restoreActivator;
        /// <summary>
        /// One repeating bg_animation per video slot, indexed by selection, so a pick can stop the
        /// loop of its own slot.
        /// </summary>
        List<ActionActivator> m_backgroundActivators = new List<ActionActivator>();
        /// <summary>
        /// Idle bg_animation loops of the pick buttons, rebuilt by FillSelectionControls and
        /// started by StartBackgroundAnimations.
        /// </summary>
        List<ActionActivator> m_selectionsAnimations = new List<ActionActivator>();

        // Objects
        BitmapTextSceneObject m_picks;

        /// <summary>
        /// Intro popup, reused as the help screen by OnHelpBtnPressed.
        /// </summary>
        SceneObject m_startScene;
        /// <summary>
        /// Map scene holding the keys, level icons, way paths, per-round total texts, the picks
        /// text and the total win text.
        /// </summary>
        SceneObject m_mapScene;
        /// <summary>
        /// Content manager owned by the map scene; it is created in BuildMapScene and disposed in
        /// Destroy.
        /// </summary>
        protected IContentManager m_mapSceneContentManager;

        /// <summary>
        /// Per-level records from the server (level, mapsCounter, keysCounter, levelAmount); the
        /// list may contain null entries.
        /// </summary>
        List<IDictionary> m_additionalItems;

        public MiniGame12(
            IGameService gameService,
            MinigameStartParams startParams,
            IDispatcher dispatcher,
            SlotsGame game,
            IContentManager commonContentManager)
                : base(1, SELECTION_COUNT, gameService, startParams, dispatcher, game, commonContentManager)
        {
            // Round 1 starts with five picks.
            m_totalSelectionsAvailable = 5;
        }

        public override void Create()
        {
            // base.Create runs first, so the main scene exists before FillBackgroundAnimation
            // looks up its video objects.
            base.Create();

            var bonusStartGameMessage = _bonusStartGameMessage;

            // create back layout
            m_mapScene = BuildMapScene();

            // fill array of animations 
            FillBackgroundAnimation();

            // Restore path: rebuilds the map progress of completed levels and replays the picks of
            // the current level as one sequence.
            if (_startParams.IsRestored)
            {
                List<AbstractIntervalAction> actions = new List<AbstractIntervalAction>();

                BuildStartScene();

                // The stored levelAmount is cumulative, so these carry the previous record's
                // multiplier and total between loop iterations.
                var lastMapsMultiplier = 1;
                var lastTotalWin = 0.0d;

                foreach (IDictionary additionalItem in m_additionalItems)
                {
                    if (additionalItem != null)
                    {
                        // Stored levels are zero-based and rounds are one-based, so level 0
                        // corresponds to round 1.
                        var levelIndex = (int)additionalItem["level"];

                        var currLevel = levelIndex + 1;

                        var currentRound = _currRound;

                        var mapCounter = (int)additionalItem["mapsCounter"];
                        var keysCounter = (int)additionalItem["keysCounter"];
                        var mapsMultiplier = mapCounter > 1 ? mapCounter : 1;

                        var totalWin = (double)additionalItem["levelAmount"];

                        // Records below the current round are finished levels; only their map
                        // progress and round total are replayed.
                        if (currLevel < currentRound)
                        {
                            AbstractIntervalAction level = new EmptyIntervalAction();
                            AbstractIntervalAction mapsToLevel = new EmptyIntervalAction();
                            AbstractIntervalAction setTotalWin = new EmptyIntervalAction();

                            // Each finished level overwrites the key count, so the last finished
                            // level leaves the count in force for the current round.
                            m_keysCounter = keysCounter;

                            AbstractIntervalAction way;

                            // Maps found means a short path, the "x{count}" maps-to-level
                            // animation and the next level's icon. No maps means the long path
                            // with no icon.
                            if (mapCounter > 0)
                            {
                                level = BuildLevelAnimation(currLevel + 1);
                                mapsToLevel = BuildMapsToLevel(currLevel + 1, mapCounter);
                                way = new SequenceInterval(BuildShortWayAnimation(currLevel));
                            }
                            else
                            {
                                way = new SequenceInterval(BuildLongWayAnimation(currLevel));
                            }

                            // Turns the cumulative total into this level's win. For example,
                            // records of 100 and then 250 give 100 and then 150. An unchanged
                            // total gives 0.
                            if (Math.Abs(totalWin - lastTotalWin) > double.Epsilon)
                            {
                                lastTotalWin = totalWin - lastTotalWin;
                            }
                            else
                            {
                                lastTotalWin = 0.0;
                            }

                            // Copies for the lambda, because lastTotalWin and lastMapsMultiplier
                            // change on later iterations before the action runs.
                            var localTotalWin = lastTotalWin;
                            var localMultiplier = lastMapsMultiplier;

                            setTotalWin.Beginning += () =>
                            {
                                UpdateTotalText(currLevel, localTotalWin, localMultiplier);
                            };

                            // The multiplier earned on this level applies to the next one, so it
                            // is stored only after this level's total has been scheduled.
                            lastMapsMultiplier = mapsMultiplier;
                            lastTotalWin = totalWin;
    
                            actions.Add(new SequenceInterval(way, mapsToLevel, level, setTotalWin));
                            continue;
                        }

                        // The current level's picks come from the start message: icons hold the
                        // positions and values hold the prizes, matched by index.
                        var selectionsMade = bonusStartGameMessage.icons;
                        var prizesAmount = bonusStartGameMessage.values;

                        // Round 1 begins with one key. Later rounds recompute their picks and show
                        // the keys carried from the last finished level.
                        if (_currRound == 1)
                        {
                            m_keysCounter = 1;
                        }
                        else
                        {
                            // This also zeroes m_mapsCounter, so the replayed map picks below
                            // count up again from zero.
                            ResetRoundCounters();

                            for (int i = 0; i < m_keysCounter; ++i)
                            {
                                var key = m_mapScene.FindById<SceneObject>(string.Format("key{0}", i));
                                if (key != null)
                                {
                                    SetVisibility(key, true);
                                }
                            }
                        }

                        for (int i = 0; i < selectionsMade.Count; ++i)
                        {
                            var value = prizesAmount[i];
                            var selection = (int)selectionsMade[i];

                            m_localSelectionsMade.Add(selection);

                            // lastMapsMultiplier now holds the multiplier earned on the previous
                            // level, which is the one in force for the current level.
                            var anim = BuildShowDownAnimation(selection, value, lastMapsMultiplier);

                            if (value > 0)
                            {
                                // The win and the final-round key use are applied when the reveal
                                // starts playing, so the totals advance in step with the replay.
                                anim.Beginning += () =>
                                {
                                    _totalWin2 += value;

                                    if (_currRound == 5)
                                    {
                                        DecreaseKeysCounter();
                                    }
                                };
                            }

                            // Every replayed pick, including maps and keys, takes one pick from
                            // the count.
                            anim.Beginning += () =>
                            {
                                m_totalSelectionsAvailable--;
                                UpdateTotalWinText();
                            };

                            actions.Add(anim);
                        }

                        var endRoundAnim = new EmptyIntervalAction();

                        // When this flag is set, the replay ends the same way a finished round
                        // does: it plays the path animation, writes this level's total and moves
                        // to the next round.
                        if (bonusStartGameMessage.GetAdditionalValue("USER_CHOISE_IN_NEW_LEWEL", defaultValue: false))
                        {
                            var localWin = lastTotalWin;
                            var localMultiplier = lastMapsMultiplier;

                            endRoundAnim.Beginning += () =>
                            {
                                UpdateTotalWinText();
                                // totalWin is this record's cumulative amount and localWin the
                                // previous one; the difference divided by the multiplier gives
                                // this level's displayed total.
                                UpdateTotalText(currLevel, totalWin - localWin, localMultiplier);

                                GoToNextRound();
                            };

                            actions.Add(new SequenceInterval(BuildWayAnimation(_currRound), endRoundAnim));
                        }
                    }
                }

                var restoreAction = new SequenceInterval(actions);

                // Controls stay off while the replay runs, so the player cannot pick during it.
                restoreAction.Beginning += () =>
                {
                    EnableControls(false);
                };

                restoreAction.Done += () =>
                {
                    EnableControls(true);
                };

                m_restoreActivator = new ActionActivator(_game.FramePulse, restoreAction);
            }
            else if (_currRound == 1)
            {
                m_keysCounter = 1;
            }

            // Shows key0, the single starting key.
            ShowKeys(0);

            // These lookups come last, so any UpdateTotalWinText call during Create skips the
            // picks text while m_picks is still null.
            m_picks = m_mapScene.FindById<BitmapTextSceneObject>("picks.text");
            _textTotalWin = m_mapScene.FindById<BitmapTextSceneObject>("totalwin.text");

            UpdateTotalWinText();
        }

        void DecreaseKeysCounter()
        {
            // Hides the highest visible key, key{n-1}, and decrements the count. For example, 3
            // keys hide key2 and leave 2.
            var key = m_mapScene.FindById<SceneObject>(string.Format("key{0}", m_keysCounter - 1));
            m_keysCounter--;
            if (key != null)
            {
                SetVisibility(key, false);
            }
        }

        void FillBackgroundAnimation()
        {
            // Old loops still point at a scene that GoToNextRound has disposed, so they are
            // stopped and dropped before the current main scene is read.
            foreach (var backgroundActivator in m_backgroundActivators)
            {
                backgroundActivator.Stop();
            }
            m_backgroundActivators.Clear();

            for (int i = 0; i < SELECTION_COUNT; ++i)
            {
                AbstractIntervalAction animation = new ParallelInterval(
                                Shared.Utils.GetObjectActions(
                                    _mainScene.FindById<SceneObject>("video" + i),
                                    "bg_animation"
                                )
                            );

                // Activators are only built here; StartBackgroundAnimations starts them.
                m_backgroundActivators.Add(new ActionActivator(_game.FramePulse, new RepeatInterval(animation)));
            }
        }

        public override void Start()
        {
            StartBackgroundAnimations();

            // A restored game skips the intro, so the round's own music and the restore replay
            // start at once. A new game plays the generic music under the start popup.
            if (_startParams.IsRestored)
            {
                var loadingSprite = _rootScene.FindById<SceneObject>("loadingSprite.spr");
                if (loadingSprite != null)
                {
                    loadingSprite.Visible = false;
                }

                _soundManager.Play( string.Format("round{0}_", this._currRound) + "bg_music", true);

                m_restoreActivator.Start();
            }
            else
            {
                _soundManager.Play("bg_music", true);
            }
        }

        /// <summary>
        /// Closes the intro popup and hands over to the round, whether the popup came from game
        /// start or from help.
        /// </summary>
        protected override void OnStartBtnPressed()
        {
            var closeAnimation = BuildIntroSceneAnimation("close");
            var startScene = m_startScene.FindById<AbstractButton>("start.button");

            // The start button cannot be touched while the popup closes, which prevents a second
            // press from starting another close.
            closeAnimation.Beginning += () =>
            {
                startScene.IsTouchable = false;
            };

            closeAnimation.Done += () =>
            {
                startScene.IsTouchable = true;

                // The start scene is only removed, not disposed, so the help button can show it
                // again.
                _rootScene.RemoveChild(m_startScene);

                var loadingSprite = _rootScene.FindById<SceneObject>("loadingSprite.spr");
                if (loadingSprite != null)
                {
                    loadingSprite.Visible = false;
                }

                EnableControls(true);

                _soundManager.Stop("bg_music");

                _soundManager.Play(string.Format("round{0}_", this._currRound) + "bg_music", true);
            };

            // Ends the looping open animation before the close animation replaces it on the same
            // activator field.
            m_startSceneActivator.End();
            m_startSceneActivator = new ActionActivator(_game.FramePulse, closeAnimation);
            m_startSceneActivator.Start();

            _popupOpened = PopupOpened.Closed;
        }

        /// <summary>
        /// Reopens the intro scene as a help popup, with the "return" text in place of the "start"
        /// text; OnStartBtnPressed closes it again.
        /// </summary>
        void OnHelpBtnPressed()
        {
            var loadingSprite = _rootScene.FindById<SceneObject>("loadingSprite.spr");
            if (loadingSprite != null)
            {
                loadingSprite.Visible = true;
            }

            // AddChild puts back the scene that OnStartBtnPressed removed.
            _rootScene.AddChild(m_startScene);

            m_startSceneActivator.End();

            var startText = m_startScene.FindById<BitmapTextSceneObject>("start.text");
            var retText = m_startScene.FindById<BitmapTextSceneObject>("return.text");

            startText.Visible = false;
            retText.Visible = true;

            var openAnimation = BuildIntroSceneAnimation("open");
            var startAnimation = BuildIntroSceneAnimation("start_animation");

            openAnimation.Beginning += () =>
            {
                EnableControls(false);
            };

            m_startSceneActivator = new ActionActivator(_game.FramePulse, new ParallelInterval(openAnimation, new RepeatInterval(startAnimation)));
            m_startSceneActivator.Start();
        }

        /// <summary>
        /// Looks for the named actions on prize_{selection} and, if none are found, under the round
        /// folder. For example, "map" in round 2 falls back to "bonus/round2/map".
        /// </summary>
        AbstractIntervalAction BuildPrizeAnimation(int selection, string name)
        {
            var prizeScene = _mainScene.FindById<SceneObject>("prize_" + selection);
            var anim = Shared.Utils.GetObjectActions(prizeScene, name);
           
            if (anim.Count == 0)
            {
                anim = Shared.Utils.GetObjectActions(prizeScene, string.Format("bonus/round{0}/", this._currRound) + name);
            }
            
            return new ParallelInterval(anim);
        }

        /// <summary>
        /// Same lookup as BuildPrizeAnimation on the intro's "map" object, falling back to
        /// "bonus/intro/{name}".
        /// </summary>
        AbstractIntervalAction BuildIntroSceneAnimation(string name)
        {
            var mapAnimationObj = m_startScene.FindById<SceneObject>("map");
            var anim = Shared.Utils.GetObjectActions(mapAnimationObj, name);

            if (anim.Count == 0)
            {
                anim = Shared.Utils.GetObjectActions(mapAnimationObj, "bonus/intro/" + name);
            }

            return new ParallelInterval(anim);
        }

        /// <summary>
        /// Called again after each round change, once FillBackgroundAnimation and
        /// FillSelectionControls have rebuilt the loops for the new main scene.
        /// </summary>
        void StartBackgroundAnimations()
        {
            foreach (var backgroundActivator in m_backgroundActivators)
            {
                backgroundActivator.Start();
            }

            foreach (var selectionsAnimation in m_selectionsAnimations)
            {
                selectionsAnimation.Start();
            }

            AbstractIntervalAction animation = new ParallelInterval(
                            Shared.Utils.GetObjectActions(
                                _mainScene.FindById<SceneObject>("sceneAnimation"),
                                "sceneAnimation"
                            )
                        );

            // The whole-scene loop is added through AddActivator rather than kept in a field.
            AddActivator(new ActionActivator(_game.FramePulse, new RepeatInterval(animation)), true);
        }

        /// <summary>
        /// Binds the 12 buttons item0 to item11 of the given scene, replacing any bindings and idle
        /// loops from the previous main scene.
        /// </summary>
        protected override void FillSelectionControls(SceneObject scene)
        {
            var pattern = GetSelectionsPattern(_currRound);
            var count = GetSelectionsAvailable(_currRound);

            _selectionControls.Clear();
            foreach (var selectionsAnimation in m_selectionsAnimations)
            {
                selectionsAnimation.Stop();
            }
            m_selectionsAnimations.Clear();

            for (int i = 0; i < count; ++i)
            {
                var btnSelection = (Button)scene.FindById(string.Format(pattern, i));
                // Copies the loop index so that each Up handler keeps its own position instead of
                // the shared loop variable.
                int selection = i;

                btnSelection.Up += (b, t1, t2) =>
                {
                    // Touch is disabled before the pick is forwarded, so one button cannot send
                    // two picks.
                    btnSelection.IsTouchable = false;
                    OnItemSelected(selection);
                };
                
                _selectionControls.Add(btnSelection);
                HandleSelectionControlInit(i, btnSelection, scene);

                m_selectionsAnimations.Add(new ActionActivator(_game.FramePulse,
                                                               new RepeatInterval(
                                                                  new SequenceInterval(Shared.Utils.GetObjectActions(btnSelection, "bg_animation")))));
            }
        }

        /// <summary>
        /// The help button follows the same on/off state as the pick buttons. The null-conditional
        /// call copes with being called when no main scene exists yet.
        /// </summary>
        protected override void EnableControls(bool enable)
        {
            // we allow show info even if we are not the clients turn
            var button = (AbstractButton)_mainScene?.FindById("help.button");

            if (button != null)
            {
                button.IsTouchable = enable;
            }

            base.EnableControls(enable);
        }

        /// <summary>
        /// Writes a round's total into total_{round}.text, divided by the multiplier in force. For
        /// example, 300 at multiplier 3 shows 100.
        /// </summary>
        void UpdateTotalText(int round, double value, int multiplier = 1)
        {
            var totalTextRound = m_mapScene.FindById<BitmapTextSceneObject>($"total_{round}.text");

            if (totalTextRound != null)
            {
                totalTextRound.TextRenderer.Text = (value / multiplier).ToString();
            }
        }

        protected override SceneObject BuildStartScene()
        {
            // Keeps the scene so OnStartBtnPressed, OnHelpBtnPressed and Destroy can reach it.
            m_startScene = base.BuildStartScene();

            AbstractIntervalAction openAnimation = BuildIntroSceneAnimation("open");
            AbstractIntervalAction startAnimation = BuildIntroSceneAnimation("start_animation");

            var startText = m_startScene.FindById<BitmapTextSceneObject>("start.text");
            var retText = m_startScene.FindById<BitmapTextSceneObject>("return.text");

            startText.TextRenderer.Text = "Start the Bonus";
            retText.TextRenderer.Text = "Return to Bonus";
            retText.Visible = false;

            // The opening plays once while start_animation loops beside it, until a button press
            // ends this activator.
            m_startSceneActivator = new ActionActivator(_game.FramePulse, new ParallelInterval(openAnimation, new RepeatInterval(startAnimation)));
            m_startSceneActivator.Start();

            Shared.Utils.CenterScene(m_startScene, _game);
            Shared.Utils.FixSlotCoordinateSystemPosition(m_startScene);

            return m_startScene;
        }

        protected override SceneObject BuildFinishScene(bool isWinning)
        {
            var finishScene = base.BuildFinishScene(isWinning);

            return finishScene;
        }

        /// <summary>
        /// Loads the map scene with its own content manager and adds it to the root scene, where it
        /// stays for the whole bonus.
        /// </summary>
        protected SceneObject BuildMapScene()
        {
            var sceneBuilder = new SceneBuilder();
            var game = _game;

            m_mapSceneContentManager = CreateManagedContentManager(game.Platform,  _globalContentManager, GetGlobalPckgName());

            var scene = sceneBuilder.BuildScene(_game, m_mapSceneContentManager, m_mapSceneContentManager.Load<SceneResource>("bonus/map/scene.object"));

            // When the intro exists, the map is drawn under the intro and the main scene under the
            // map.
            if (m_startScene != null)
            {
                scene.DrawOrder = m_startScene.DrawOrder - 1;
                _mainScene.DrawOrder = scene.DrawOrder - 1;
            }

            // On screens that need cut borders, the container's X position is halved and
            // truncated; for example, 205 becomes 102.
            if (Shared.Utils.NeedToCutBorders(_game))
            {
                var container = scene.FindById<SceneObject>("container");
                container.TransformModel.Position = new Vector2D((int)(container.TransformModel.Position.X * 0.5f), container.TransformModel.Position.Y);
            }

            Shared.Utils.CenterScene(scene, _game);
            Shared.Utils.FixSlotCoordinateSystemPosition(scene);

            _rootScene.AddChild(scene);

            return scene;
        }

        /// <summary>
        /// Builds a round's main scene with a new _roundContentManager, so a caller that replaces
        /// the scene must dispose the previous manager, as GoToNextRound does.
        /// </summary>
        protected override SceneObject BuildMainScene()
        {
            var sceneBuilder = new SceneBuilder();
            var game = _game;

            _roundContentManager = CreateManagedContentManager(game.Platform, _globalContentManager, GetGlobalPckgName());

            var scene = sceneBuilder.BuildScene(game, _roundContentManager, _roundContentManager.Load<SceneResource>(GetRoundPath() + "scene.object"));

            var button = (AbstractButton)scene.FindById("help.button");

            // we allow show info even if we are not the clients turn
            button.Up += (b, t1, t2) => OnHelpBtnPressed();

            // Binding the pick buttons here means every rebuilt round scene gets fresh handlers
            // for its own buttons.
            FillSelectionControls(scene);

            Shared.Utils.CenterScene(scene, game);
            Shared.Utils.FixSlotCoordinateSystemPosition(scene);

            return scene;
        }

        protected override void RollbackSelectionChanges(int userSelection, int localSelection)
        {
            //nothing change for selection
        }

        /// <summary>
        /// Reads the restore flag and, when it is set, derives the current round and its starting
        /// state from the last non-null level records.
        /// </summary>
        protected override void HandleRestore(BonusLevelResponse bonusStartGameMessage)
        {
            var isRestore = bonusStartGameMessage.GetAdditionalValue("IS_BONUS_GAME_RESTORED", defaultValue: false);

            if (isRestore)
            {
                _startParams.IsRestored = true;
                m_additionalItems = bonusStartGameMessage.GetAdditionalValueList<IDictionary>("ADDITIONAL_ITEMS");

                var existedAdditionalBonusItems = m_additionalItems.Cast<IDictionary>().Where(additionalItem => additionalItem != null).ToList();

                // The last non-null record is the active level, so its level plus one is the
                // current round. For example, levels 0 and 1 give round 2.
                var roundActiveIndex = existedAdditionalBonusItems.Count() - 1;
                _currRound = (int)existedAdditionalBonusItems[roundActiveIndex]["level"] + 1;

                if (_currRound == 1)
                {
                    m_totalSelectionsAvailable = 5;
                    return;
                }

                // After round 1 the previous record must exist. Its maps set the multiplier (more
                // than one map, or else 1), and its levelAmount becomes the running total win.
                m_mapsCounter = (int)existedAdditionalBonusItems[roundActiveIndex - 1]["mapsCounter"];
                m_multiplier = m_mapsCounter > 1 ? m_mapsCounter : 1;
                _totalWin2 = (double)existedAdditionalBonusItems[roundActiveIndex - 1]["levelAmount"];
            }
            else
            {
                _startParams.IsRestored = false;
            }
        }

        /// <summary>
        /// Spends one pick before the request goes to the base class, so the counter drops before
        /// the server answers. With no picks left, the controls are turned off instead.
        /// </summary>
        protected override void OnItemSelected(int selection)
        {
            if (m_totalSelectionsAvailable > 0)
            {
                m_totalSelectionsAvailable--;
                base.OnItemSelected(selection);
            }
            else
            {
                EnableControls(false);
            }

        }

        protected override void ProcessResponse(BonusLevelResponse response, int localSelection)
        {
            // userSelection is the position picked and icons[0] its prize. A non-null zIcons means
            // the server revealed the whole board, which ends the round.
            var selection = response.userSelection;
            var hasHiddenPrizes = response.zIcons != null;
            var value = (int)response.icons[0];

            // In the final round every pick uses up one key.
            if (_currRound == 5)
            {
                DecreaseKeysCounter();
            }

            // The selection is recorded before the hidden prizes are filtered, so the slot just
            // picked is not revealed again as dimmed.
            m_localSelectionsMade.Add(selection);

            UpdateTotalWinText();

            AbstractIntervalAction anim = BuildShowDownAnimation(selection, value, m_multiplier);

            anim.Beginning += () =>
            {
                m_backgroundActivators[selection].Stop();
            };

            if (hasHiddenPrizes)
            {
                var animationsToStart = new List<AbstractIntervalAction>();
                var zIcons = response.zIcons;

                var waitAction = new EmptyIntervalAction { DurationInMilliseconds = 1500 };

                // Only positions not yet picked get the dimmed reveal; the "_dimmed" variant does
                // not count maps or add keys.
                foreach (var icon in zIcons)
                {
                    if (!m_localSelectionsMade.Contains(icon.position))
                    {
                        animationsToStart.Add(BuildShowDownAnimation(icon.position, icon.value, m_multiplier, subname:"_dimmed"));
                    }
                }

                // Order of play: the pick's reveal, all dimmed reveals together, the path to the
                // next level, then a 1.5 second pause.
                anim = new SequenceInterval(anim, 
                                            new ParallelInterval(animationsToStart), 
                                            BuildWayAnimation(_currRound),
                                            waitAction);

                if (m_isMinigameFinished)
                {
                    anim.Done += () =>
                    {
                        Finish(new FinishResult(response.totalWin, response.totalbet, false, true), 2000);
                    };
                }
                else
                {
                    // Sums the positive prizes at the picked positions, indexing zIcons by
                    // position. Maps and keys are not positive and so are not counted. For
                    // example, picks of 30 and 60 give 90, shown as 30 at multiplier 3.
                    var roundWin = 0;
                    foreach (var iCon in m_localSelectionsMade)
                    {
                        var ico = zIcons[iCon];

                        if (ico.value > 0)
                        {
                            roundWin += ico.value;
                        }
                    }

                    anim.Done += () =>
                    {
                        // The round total is written and the round changes only after the whole
                        // end-of-round sequence has played.
                        UpdateTotalText(_currRound, roundWin, m_multiplier);
                        GoToNextRound();
                    };
                }
            }

            AddActivator(new ActionActivator(_game.FramePulse, anim), true);
        }

        /// <summary>
        /// Builds the reveal of one slot: the slot's video, plus a prize animation chosen by value.
        /// 0 is a map, above 0 is coins and below 0 is keys. A non-empty subname gives the dimmed
        /// variant.
        /// </summary>
        AbstractIntervalAction BuildShowDownAnimation(int localSelection, int value, int multiplier = 1, string subname = "")
        {
            var nextRound = _currRound + 1;

            AbstractIntervalAction videoAnim = new ParallelInterval(Shared.Utils.GetObjectActions(_mainScene.FindById<SceneObject>("video" + localSelection), "video" + subname));
            AbstractIntervalAction anim = new EmptyIntervalAction();
            AbstractIntervalAction mapToLevelAnim = new EmptyIntervalAction();
            AbstractIntervalAction levelAnim = new EmptyIntervalAction();
            AbstractIntervalAction screenWinAnim = new EmptyIntervalAction();
            AbstractIntervalAction additionalAnim = new EmptyIntervalAction();

            if (value == 0)
            {
                anim = BuildPrizeAnimation(localSelection, "map" + subname);

                // Only real picks count maps and chain the maps-to-level and next-level
                // animations. The counter increases when the reveal is built, not when it plays.
                if (subname.Length == 0)
                {
                    m_mapsCounter++;

                    mapToLevelAnim = BuildMapsToLevel(nextRound, m_mapsCounter);
                    levelAnim = BuildLevelAnimation(nextRound);
                }

                additionalAnim.Beginning += () =>
                {
                    _soundManager.Play("map_picked");
                };
            }
            if (value > 0)
            {                
                // Displayed coins are divided by the multiplier using integer division; for
                // example, 50 at multiplier 3 shows 16.
                value /= multiplier;

                // Next(0, 2) yields 0 or 1, so the sound is coins_picked0 or coins_picked1.
                var coinSoundIndex = StaticRandom.Instance.Next(0, 2);
                
                var textResult = _mainScene.FindById<SceneObject>("text_result_" + localSelection);

                if (subname.Length == 0)
                {
                    anim = BuildPrizeAnimation(localSelection, "coins" + subname);

                    additionalAnim.Beginning += () =>
                    {
                        _soundManager.Play($"coins_picked{coinSoundIndex}");
                    };
                }

                screenWinAnim = new ParallelInterval(Shared.Utils.GetObjectActions(textResult, "win" + subname));

                foreach (var txt in textResult.FindByType<BitmapTextSceneObject>())
                {
                    txt.TextRenderer.Text = Math.Abs(value).ToString();
                }
            }
            if (value < 0)
            {
                // The animation name carries the key count; for example, -2 gives "key_2".
                anim = BuildPrizeAnimation(localSelection, "key_" + Math.Abs(value) + subname);

                additionalAnim.Beginning += () =>
                {
                    if (subname.Length == 0)
                    {
                        // Shows the new keys after the ones already shown, then adds them to the
                        // count. For example, with 1 key, -2 shows key1 and key2 and leaves 3.
                        ShowKeys(m_keysCounter, value);

                        m_keysCounter += Math.Abs(value);

                        _soundManager.Play("key_picked");

                    }
                };
            }

            // The original additionalAnim carries only the sound and key callbacks; it runs beside
            // the video while the prize, win text, map and level steps play in sequence.
            additionalAnim = new ParallelInterval(additionalAnim, videoAnim, new SequenceInterval(anim, screenWinAnim, mapToLevelAnim, levelAnim));

            additionalAnim.Beginning += () =>
            {
                // When the reveal starts, the slot's idle loop stops and its button is hidden, so
                // the slot cannot be picked again.
                m_backgroundActivators[localSelection].Stop();
                _selectionControls[localSelection].Visible = false;

                if (subname.Length == 0)
                {
                    _soundManager.Play( string.Format("round{0}_", _currRound) + $"video_animation{localSelection}" );
                }
            };

            return additionalAnim;
        }

        /// <summary>
        /// Makes |value| keys visible starting at index keysCounter; for example, (1, -2) shows
        /// key1 and key2.
        /// </summary>
        void ShowKeys(int keysCounter, int value = 1)
        {
            for (int i = keysCounter, count = Math.Abs(value) + keysCounter; i < count; ++i)
            {
                var key = m_mapScene.FindById<SceneObject>($"key{i}");
                if (key != null)
                {
                    SetVisibility(key, true);
                }
            }
        }

        /// <summary>
        /// Moves to the next round, or straight to the final round when no map was found, and swaps
        /// in a new main scene behind an appear animation.
        /// </summary>
        void GoToNextRound()
        {
            var prevRound = _currRound;
            m_localSelectionsMade.Clear();

            // The multiplier must be taken from m_mapsCounter here, because ResetRoundCounters
            // zeroes it once the animation is done.
            if (m_mapsCounter > 0)
            {
                m_multiplier = m_mapsCounter;
                _currRound++;
            }
            else
            {
                m_multiplier = 1;
                _currRound = GetRoundsCount();
            }

            var prevScene = _mainScene;
            var prevContentManager = _roundContentManager;

            // The new scene is built now so the appear animation can target it, while the old
            // scene and its content manager stay alive until the animation begins.
            _mainScene = BuildMainScene();

            var mainSpriteCollection = _mainScene.Children[0];

            var anim = BuildFadeOutAnimation();

            anim.Beginning += () =>
            {
                // The new scene takes the old scene's draw layer, then the old scene and its
                // content manager are disposed.
                _mainScene.DrawOrder = prevScene.DrawOrder - 1;

                _rootScene.RemoveChild(prevScene);
                prevScene.Dispose();
                prevScene = null;

                prevContentManager.Dispose();
                prevContentManager = null;

                _rootScene.AddChild(_mainScene);
            };

            // Counters and background loops are rebuilt only after the appear animation, because
            // the loops must target the new scene's video objects.
            anim.Done += () =>
            {
                ResetRoundCounters();
                FillBackgroundAnimation();
                StartBackgroundAnimations();
            };

            AddActivator(new ActionActivator(_game.FramePulse, anim), true);

            // Stops every slot's video sound and the music of the round being left before the new
            // round's music starts.
            for (int i = 0; i < SELECTION_COUNT; ++i)
            {
                _soundManager.Stop( string.Format("round{0}_", prevRound) + $"video_animation{i}" );
            }

            _soundManager.Stop( string.Format("round{0}_", prevRound) + "bg_music");

            _soundManager.Play( string.Format("round{0}_", this._currRound) + "bg_music", true);
        }

        /// <summary>
        /// Plays the "x{mapsCounter}" animation on mapsToLevel_{level}, falling back to
        /// "bonus/map/x{mapsCounter}". If the object is missing, the result is an empty parallel
        /// action.
        /// </summary>
        AbstractIntervalAction BuildMapsToLevel(int level, int mapsCounter)
        {
            var mapToLevelObj = m_mapScene.FindById<SceneObject>($"mapsToLevel_{level}");
            var anim = new List<AbstractIntervalAction>();

            if (mapToLevelObj != null)
            {
                anim = Shared.Utils.GetObjectActions(mapToLevelObj, $"x{mapsCounter}");

                if (anim.Count == 0)
                {
                    anim = Shared.Utils.GetObjectActions(mapToLevelObj, $"bonus/map/x{mapsCounter}");
                }
            }

            return new ParallelInterval(anim);
        }

        /// <summary>
        /// The object and its animation share the name level{level}_icon; a missing object gives an
        /// empty action.
        /// </summary>
        AbstractIntervalAction BuildLevelAnimation(int level)
        {
            var name = $"level{level}_icon";
            var levelObj = m_mapScene.FindById<SceneObject>(name);
            var anim = new List<AbstractIntervalAction>();

            if (levelObj != null)
            {
                anim = Shared.Utils.GetObjectActions(levelObj, name);
            }

            return new ParallelInterval(anim);
        }

        AbstractIntervalAction BuildShortWayAnimation(int level)
        {
            var wayObj = m_mapScene.FindById<SceneObject>("ways");
            var anim = Shared.Utils.GetObjectActions(wayObj, $"way_short_{level}");

            if (anim.Count == 0)
            {
                anim = Shared.Utils.GetObjectActions(wayObj, $"bonus/map/way_short_{level}");
            }

            return new ParallelInterval(anim);
        }

        AbstractIntervalAction BuildLongWayAnimation(int level)
        {
            var wayObj = m_mapScene.FindById<SceneObject>("ways");
            var anim = Shared.Utils.GetObjectActions(wayObj, $"way_long_{level}");

            if (anim.Count == 0)
            {
                anim = Shared.Utils.GetObjectActions(wayObj, $"bonus/map/way_long_{level}");
            }

            return new ParallelInterval(anim);
        }

        /// <summary>
        /// A round with no maps uses the long path, which skips to the final level, except from
        /// round 4, where the next round is the final one anyway. Otherwise the short path is used.
        /// </summary>
        AbstractIntervalAction BuildWayAnimation(int currRound)
        {
            AbstractIntervalAction way;

            if (m_mapsCounter == 0 && currRound != GetRoundsCount() - 1)
            {
                way = BuildLongWayAnimation(currRound);
            }
            else
            {
                way = BuildShortWayAnimation(currRound);
            }

            return way;
        }

        /// <summary>
        /// Uses the first tween in appear.tween and applies it to the current _mainScene with the
        /// current round content manager, so it must be called after both are replaced.
        /// </summary>
        AbstractIntervalAction BuildFadeOutAnimation()
        {
            var animResource = _roundContentManager.Load<Animation[]>("bonus/common/appear.tween")[0];
            var actionBuilder = new ActionBuilder();

            return Shared.Utils.BuildAction(_mainScene, animResource, actionBuilder, _game);
        }

        protected void ResetRoundCounters()
        {
            // The final round allows one pick per key, round 1 allows 5 picks and the other rounds
            // 3. For example, 4 keys give 4 picks in round 5.
            m_totalSelectionsAvailable = (_currRound == GetRoundsCount()) ? m_keysCounter : 3;

            if (_currRound == 1)
            {
                m_totalSelectionsAvailable = 5;
            }

            m_mapsCounter = 0;

            UpdateTotalWinText();
        }

        /// <summary>
        /// Stops every activator this class keeps, and disposes the intro scene, the map scene and
        /// the map content manager, before base.Destroy runs.
        /// </summary>
        public override void Destroy()
        {
            if (m_startSceneActivator != null)
            {
                m_startSceneActivator.Stop();
                m_startSceneActivator = null;
            }

            if (m_restoreActivator != null)
            {
                m_restoreActivator.Stop();
                m_restoreActivator = null;
            }

            foreach (var backgroundActivator in m_backgroundActivators)
            {
                backgroundActivator.Stop();
            }
            m_backgroundActivators.Clear();

            foreach (var selectionAnimationActivator in m_selectionsAnimations)
            {
                selectionAnimationActivator.Stop();
            }
            m_selectionsAnimations.Clear();

            if (m_startScene != null)
            {
                m_startScene.Dispose();
                m_startScene = null;
            }

            if (m_mapScene != null)
            {
                m_mapScene.Dispose();
                m_mapScene = null;
            }

            if (m_mapSceneContentManager != null)
            {
                m_mapSceneContentManager.Dispose();
                m_mapSceneContentManager = null;
            }

            base.Destroy();
        }

        /// <summary>
        /// Also shows the remaining picks, formatted by StringSeparatedByCommaFromNumber, once the
        /// map scene's text has been found.
        /// </summary>
        protected override void UpdateTotalWinText()
        {
            base.UpdateTotalWinText();

            if (m_picks != null)
            {
                m_picks.TextRenderer.Text = m_totalSelectionsAvailable.StringSeparatedByCommaFromNumber();
            }
        }

        int GetRoundsCount()
        {
            return 5;
        }

        protected override string PathForSoundManager()
        {
            return string.Format("bonus/common");
        }

        protected override string GetFinishPath(int forRound, bool isWinning)
        {
            return "bonus/win/";
        }

        /// <summary>
        /// Every round binds all 12 buttons; the limit on picks comes from
        /// m_totalSelectionsAvailable instead.
        /// </summary>
        protected override int GetSelectionsAvailable(int forRound)
        {
            return SELECTION_COUNT;
        }

        protected override string GetSelectionsPattern(int forRound)
        {
            return SELECTION_PATTERN;
        }

        /// <summary>
        /// Formats a button id from SELECTION_PATTERN; for example, index 3 gives "item3".
        /// </summary>
        string GetButton(int index)
        {
            return string.Format(SELECTION_PATTERN, index);
        }
    }
}
