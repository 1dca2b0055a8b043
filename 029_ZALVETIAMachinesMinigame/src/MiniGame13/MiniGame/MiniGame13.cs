/*
 * Runs a two-stage pick bonus. It starts with a lobby of three items that loop arrow animations,
 * then opens a ZombiRound for the item the player picked. Create collects, for each item, the
 * arrow loop, the "win" and "notwin" result animations and the result texts. Start either plays
 * the arrows or, for a restored minigame, rebuilds the round named by NUMBER_OF_ROOM straight
 * away. The first response comes while m_isInLobby is true and goes to GoToRound, which swaps the
 * lobby for the round scene once the result animations end. Later responses drive the round's pick
 * and finish animations, and the finish passes totalWin to Finish.
 */
#region using7^
using System.Collections.Generic;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Content;
using Evtero.Scene.V2;
using Evtero.Xml;
using ZALVETIA.Machines.Minigame.MiniGame;
using ZALVETIA.Machines.Minigame.SmartMiniGameV2;
using ZALVETIA.Machines.Shared;
using Slots.Common;
using Slots.Common.Screen;
using Slots.Common.API.Model.Machine;
using Slots.Common.Plugin;
using Slots.Common.Machines;
using SM = ZALVETIA.Machines;
using ReelsEngine.V2ToV3Migration;
#endregion 7$

namespace ZALVETIA.Machines.Minigame.MiniGame13.MiniGame
{
    public class MiniGame13 : SmartMiniGamePlugin
    {
        #region fields/properties8^
        /// <summary>
        /// True while the three-item lobby is shown. It becomes false in Start for a restored game,
        /// or in GoToRound's notwin handler when the round scene replaces the lobby. It decides how
        /// OnItemSelected, RollbackSelectionChanges and ProcessResponse behave.
        /// </summary>
        private bool m_isInLobby;

        /// <summary>
        /// Result animations keyed by item index (0 to 2) and action key ("win" or "notwin"),
        /// filled in Create. RoundItemActionKey has no equality override, so GoToRound reads
        /// entries back only through key objects it takes from this map.
        /// </summary>
        private readonly Dictionary<RoundItemActionKey, ParallelInterval> resultActionsMap =
            new Dictionary<RoundItemActionKey, ParallelInterval>();

        /// <summary>
        /// Bitmap texts found under each item's _result_ object, keyed by item index; GoToRound
        /// writes the "x" labels into them.
        /// </summary>
        private readonly Dictionary<int, List<BitmapTextSceneObject>> resultTextSceneObjects =
            new Dictionary<int, List<BitmapTextSceneObject>>();

        /// <summary>
        /// One looping arrow activator per item; Start runs them only when the minigame is not
        /// restored.
        /// </summary>
        private readonly List<ActionActivator> startActions = new List<ActionActivator>(); 
        #endregion 8$
        #region methods9^
        public MiniGame13(IGameService gameService, MinigameStartParams startParams,
            IDispatcher dispatcher, SlotsGame game, IContentManager commonContentManager)
            : base(1, 13, gameService, startParams, dispatcher, game, commonContentManager)
        {
            m_isInLobby = true;
            // _currRound stays 0 until GoToRound chooses a round or Start reads one back.
            _currRound = 0;
        }

        /// <summary>
        /// Every round uses the same intro path, and the finish screen path is fixed as well.
        /// </summary>
        protected override string GetRoundPath()
        {
            return _bonusPath + "/intro/";
        }

        protected override string GetFinishPath(int forRound, bool isWinning)
        {
            return "bonus/win/";
        }

        /// <summary>
        /// The lobby and each round allow three selections regardless of the round number.
        /// </summary>
        protected override int GetSelectionsAvailable(int forRound)
        {
            return 3;
        }

        protected override string GetSelectionsPattern(int forRound)
        {
            return "item_{0}";
        }

        protected override bool ShowStartUpScreen()
        {
            return false;
        }

        protected override SceneObject CenterScene(SceneObject scene)
        {
            return base.CenterScene(scene);
        }

        public override void Create()
        {
            base.Create();
            // A restored minigame never shows the lobby, so no arrow or result animations are
            // built and Start goes straight to the round.
            if(m_isMinigameRestored)
            {
                return;
            }

            // Items are numbered 0 to 2 in code and 1 to 3 in scene ids; for example, i = 0 uses
            // arrow_1_mc with the action key arrow_anim_1.
            for (int i = 0; i < 3; i++)
            {
                var arrowKey = string.Format("arrow_{0}_mc", i + 1);
                var arrowKeyAnimKey = string.Format("arrow_anim_{0}", i + 1);

                var arrowActions = GetActions(Scene.FindById<SceneObject>(arrowKey), arrowKeyAnimKey);
                // All matching child actions run together, and the whole set repeats.
                var arrowActivator = new ActionActivator(_game.FramePulse,
                    new RepeatInterval(new ParallelInterval(
                    arrowActions)));
                startActions.Add(arrowActivator);
                var resultActionKeys = new[] {"win", "notwin"};
                FillResultActions(i, resultActionKeys);
                // The activator is registered with the base here, but it starts only in Start
                // through startActions.
                AddActivator(arrowActivator, false);
            }
        }

        protected override SceneObject BuildMainScene()
        {
            var result = base.BuildMainScene();
            return result;
        }

        protected override void OnItemSelected(int selection)
        {
            // Controls are disabled at the lobby pick so no second lobby item can be chosen; the
            // lobby controls are cleared later, when the round scene replaces them.
            if(m_isInLobby)
            {
                EnableControls(false);
            }
            base.OnItemSelected(selection);
        }

        /// <summary>
        /// For item i, gathers the actions under _result_{i+1} for each key into one parallel
        /// interval and stores it. The item's result texts are read only once, on the first key.
        /// </summary>
        private void FillResultActions(int i, params string[] actionKeys)
        {
            for (int j = 0; j < actionKeys.Length; j++)
            {
                var resultSceneName = string.Format("_result_{0}", i + 1);
                var resultSceneObject = Scene.FindById<SceneObject>(resultSceneName);

                var resultParallelInterval =
                    new ParallelInterval(GetActions(resultSceneObject, actionKeys[j]));
                resultActionsMap.Add(new RoundItemActionKey
                {
                    ActionKey = actionKeys[j],
                    Id = i
                }, resultParallelInterval);
                if (!resultTextSceneObjects.ContainsKey(i))
                {
                    resultTextSceneObjects.Add(i, new List<BitmapTextSceneObject>(
                        resultSceneObject.FindByType<BitmapTextSceneObject>()));
                }
            }
        }

        /// <summary>
        /// Looks at every SceneObject that FindByType returns under the container and keeps each
        /// action whose key matches. Each match is cast to AbstractIntervalAction, which throws for
        /// an action of another type. With no matches the list comes back empty.
        /// </summary>
        private static List<AbstractIntervalAction> GetActions(SceneObject container, string actionKey)
        {
            var actions = new List<AbstractIntervalAction>();
            foreach (var resultSceneChild in container.FindByType<SceneObject>())
            {
                foreach (var action in resultSceneChild.Actions)
                {
                    if (action.Key == actionKey)
                    {
                        actions.Add((AbstractIntervalAction)action.Value);
                    }
                }
            }
            return actions;
        }

        public override void Start()
        {
            if (m_isMinigameRestored)
            {
                m_isInLobby = false;
                // NUMBER_OF_ROOM is zero-based, so a stored 1 opens round 2
                // (bonus/round2/scene.object, config element round2); the fallback 0 gives round
                // 1.
                _currRound = _bonusStartGameMessage.GetAdditionalValue<int>("NUMBER_OF_ROOM", 0) + 1;

                XmlNode roundConfig = null;
                // Without a config file, the round gets a null config node.
                if (m_configFile != null)
                {
                    roundConfig =
                        m_configFile.Root.Element("round" + _currRound);
                }
                m_currentRound = new ZombiRound(_game, string.Format("bonus/round{0}/scene.object", _currRound), roundConfig,
                _currRound);
                m_currentRound.Create(_roundContentManager, _bonusStartGameMessage, _soundManager, _startParams);

                Utils.CenterScene(m_currentRound.Scene, _game);
                m_currentRound.Scene.FixSlotCoordinateSystemPosition();
                // Touch stays off while Restore replays the earlier picks and is turned on only
                // after the scene is attached.
                m_currentRound.SetRoundTouchable(false);

                m_currentRound.Restore(_bonusStartGameMessage);

                m_currentRound.RoundItemSelected += RoundItemSelected;
                if (_mainScene != null)
                {
                    // The lobby is torn down and the round scene is put under the root, the same
                    // steps GoToRound's notwin handler runs.
                    RemoveFromMainScene(_mainScene);
                }
                EnableControls(false);
                _selectionControls.Clear();
                _rootScene.AddChild(m_currentRound.Scene);

                m_currentRound.SetRoundTouchable(true);
            }
            else
            {
                foreach (var action in startActions)
                {
                    action.Start();
                }
            }
            // base.Start runs on both paths, after the arrows or the restored round are in place.
            base.Start();
        }

        private void RoundItemSelected(object sender, RoundItemSelectedEventArgs e)
        {
            // Round picks reuse the lobby selection path, so they reach the base with the round's
            // item index.
            OnItemSelected(e.SelectedIndex);
        }

        /// <summary>
        /// Empty: this minigame writes no running total-win text.
        /// </summary>
        protected override void UpdateTotalWinText()
        {
        }

        protected override void RollbackSelectionChanges(int userSelection, int localSelection)
        {
            // Acts only inside a round, when the two indexes differ: the local item is unlocked
            // and the user's item is locked. In the lobby nothing changes.
            if(!m_isInLobby && userSelection != localSelection && m_currentRound != null)
            {
                m_currentRound.GetItemByIndex(localSelection).IsTouchable = true;
                m_currentRound.GetItemByIndex(userSelection).IsTouchable = false;
            }
        }

        protected override void ProcessResponse(BonusLevelResponse response, int localSelection)
        {
            if(m_isInLobby)
            {
                // A lobby pick always builds a fresh round, so the restored flag is cleared before
                // GoToRound.
                _startParams.IsRestored = false;
                GoToRound(localSelection, response);
                return;
            }

            // Mid-round responses only animate the pick. Once m_isMinigameFinished is set, the
            // finish sequence plays and the code waits for its completion event.
            if (!m_isMinigameFinished)
            {
                m_currentRound.StartSelectedAnimation(localSelection, response);
                return;
            }
            // Subscribed before the finish animation starts, so a completion raised during that
            // call is still caught.
            m_currentRound.FinishAnimationCompleted += CurrentRoundOnFinishAnimationCompleted;
            m_currentRound.StartFinishAntimation(localSelection, response);
        }

        private void CurrentRoundOnFinishAnimationCompleted(object sender, System.EventArgs eventArgs)
        {
            // The handler removes itself, so each subscription calls Finish once.
            m_currentRound.FinishAnimationCompleted -= CurrentRoundOnFinishAnimationCompleted;
            Finish(new FinishResult(m_response.totalWin, (double) m_response.totalbet, true, true), 2000);
        }

        protected override void FillFininshScreenFormula(FinishResult result, BitmapTextSceneObject textFormula)
        {
            // Shows totalWin split into base multiple x round multiplier x bet. With bet 10,
            // multiplier 2 and totalWin 100, the text reads "5 x 2 x 10 = 100". The multiplier is
            // 1 when the current round is not a ZombiRound. A zero bet leaves the text as it is
            // and keeps the division from running.
            var roundMultyplayer = 1;
            var zombiRound = m_currentRound as ZombiRound;
            if(zombiRound!=null)
            {
                roundMultyplayer = zombiRound.Multiplayer;
            }
            if (System.Math.Abs(result.initialBet) > 0)
                textFormula.TextRenderer.Text =
                    string.Format("{0} x {3} x {1} = {2}",
                    StringFormater.StringSeparatedByCommaFromNumber(result.totalWin/(result.initialBet * roundMultyplayer)),
                        StringFormater.StringSeparatedByCommaFromNumber(result.initialBet),
                        StringFormater.StringSeparatedByCommaFromNumber(result.totalWin),
                        roundMultyplayer);
        }

        /// <summary>
        /// roundId is the zero-based lobby item that was picked, and it opens round roundId + 1.
        /// </summary>
        private void GoToRound(int roundId, BonusLevelResponse bonusStartGameMessage)
        {
            for (int i = 0; i < 3; i++)
            {
                // Items not picked play their "enabled" actions at once, with each child's set run
                // as one parallel interval.
                if(i != roundId)
                {
                    foreach (var signSceneObject in _selectionControls[i].FindByType<SceneObject>())
                    {
                        var enabledActions = new List<AbstractIntervalAction>();
                        foreach (var action in signSceneObject.Actions)
                        {
                            if (action.Key.Equals("enabled"))
                            {
                                enabledActions.Add((AbstractIntervalAction)action.Value);
                            }
                        }
                        var enabledInterval = new ParallelInterval(enabledActions);
                        AddActivator(new ActionActivator(_game.FramePulse, enabledInterval), true);
                    }
                    
                }
                // Every item, the picked one included, shows its icons entry as "x" plus the
                // number; for example, icons[2] = 5 gives "x5". When there are fewer icons than
                // items, the text stays as it was and the icons are logged.
                foreach (var resultTextSceneObject in resultTextSceneObjects[i])
                {
                    if(bonusStartGameMessage.icons.Count > i)
                        resultTextSceneObject.TextRenderer.Text = "x" + bonusStartGameMessage.icons[i];
                    else
                    {
                        Log.Debug("Unexpected bonus message icons is not valid");
                        foreach (var icon in bonusStartGameMessage.icons)
                        {
                            Log.Debug("icon: " + icon);
                        }
                    }
                }
            }
            var activators = new List<ActionActivator>();
            XmlNode roundConfig = null;
            // For example, roundId 1 gives _currRound 2, the path bonus/round2/scene.object and
            // the config element round2. The ZombiRound is only constructed here; Create runs when
            // the first notwin interval ends.
            _currRound = roundId + 1;
            if (m_configFile != null)
            {
                roundConfig =
                    m_configFile.Root.Element("round" + _currRound);
            }
            m_currentRound = new ZombiRound(_game, string.Format("bonus/round{0}/scene.object", _currRound), roundConfig,
                _currRound);
                

            // Only the picked item's "win" entry and the other items' "notwin" entries are used;
            // the picked item's "notwin" and the others' "win" are skipped.
            ActionActivator winAction = null;
            bool notWinAdded = false;
            foreach (var key in resultActionsMap.Keys)
            {
                if(key.Id == roundId)
                {
                    if(key.ActionKey == "win")
                    {
                        winAction = new ActionActivator(_game.FramePulse, null) {Action = resultActionsMap[key]};
                        activators.Add(winAction);
                        AddActivator(winAction, false);
                    }
                }
                else if(key.ActionKey == "notwin")
                {
                    ActionActivator notWinAction = new ActionActivator(_game.FramePulse, null);
                    // Only the first notwin interval found gets the handler that swaps in the
                    // round, so the swap runs once. These activators are started by the win
                    // handler below, not here.
                    if (!notWinAdded )
                    {
                        resultActionsMap[key].Done += () =>
                        {
                            // Skipped when m_currentRound has been cleared, as Destroy does, or
                            // when there is no main scene.
                            if (m_currentRound != null && _mainScene != null )
                            {
                                // Leaving the lobby here sends the next responses to the round.
                                m_isInLobby = false;
                                m_currentRound.Create(_roundContentManager, bonusStartGameMessage, _soundManager, _startParams);

                                Utils.CenterScene(m_currentRound.Scene, _game);
                                m_currentRound.Scene.FixSlotCoordinateSystemPosition();
                                m_currentRound.SetRoundTouchable(false);
                                m_currentRound.RoundItemSelected += RoundItemSelected;
                                if (_mainScene != null)
                                {
                                    RemoveFromMainScene(_mainScene);
                                }
                                EnableControls(false);
                                _selectionControls.Clear();
                                _rootScene.AddChild(m_currentRound.Scene);
                                // The lobby music stops and round{n}_bg_music starts; for example,
                                // the second item plays round2_bg_music.
                                if (_soundManager != null)
                                {
                                    _soundManager.Stop("bg_music");
                                    _soundManager.Play(string.Format("round{0}_bg_music", _currRound));
                                }
                                m_currentRound.SetRoundTouchable(true);
                            }
                        };
                        notWinAdded = true;
                    }
                    notWinAction.Action = resultActionsMap[key];
                    activators.Add(notWinAction);
                    AddActivator(notWinAction, false);
                }
            }
            // The chosen option's "win" animation runs first, and its end starts every other
            // collected activator.
            winAction.Action.Done += () =>
            {
                // A win animation that ends after disposal starts nothing.
                if(IsDisposed)
                {
                    return;
                }
                foreach (var activator in activators)
                {
                    if (activator != winAction)
                    {
                        activator.Start();
                    }
                }
            };
            // roundId must be 0 to 2 so that Create has added a win entry for it; this start
            // begins the whole chain.
            winAction.Start();
        }

        protected override string PathForSoundManager()
        {
            // All rounds share the bonus/common sound path.
            return string.Format("bonus/common");
        }

        public override void Destroy()
        {
            // The round is unsubscribed and disposed after the base teardown, and the field is
            // cleared so the notwin handler finds no round.
            base.Destroy();
            if (m_currentRound != null)
            {
                m_currentRound.RoundItemSelected -= RoundItemSelected;
                m_currentRound.Dispose();
                m_currentRound = null;
            }
        }
        #endregion 9$
    }
}
