/*
 * A three-room bonus minigame: the player first picks one of three lobby items, each revealing a
 * multiplier, and the picked index decides which sub-game runs. While m_isInLobby is true,
 * ProcessResponse plays the reveal animation and then StartSubGame builds the chosen room. It
 * wires the room's ItemSelected back into OnItemSelected and its AnimationTransition into
 * Transition, and later responses go to the room's ShowResult. On restore, HandleRestore reads the
 * saved room and multiplier, and BuildMainScene skips the lobby and requests that room's state
 * directly. m_coefficent is the shared multiplier used by the lobby text, the sub-game and the
 * finish formula.
 */
#region

using System;
using System.Collections.Generic;
using System.Threading;
using ZALVETIA.Machines.Minigame.MiniGame;
using ZALVETIA.Machines.Shared;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Resource.Scene.V1;
using Evtero.Scene.V1.Builders.V1;
using Evtero.Content;
using Evtero.Scene.V2;
using Slots.Common;
using Slots.Common.Screen;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Slots.Common.Network.ApiRequests;
using Slots.Common.Plugin;
using Slots.Common.Plugin.Model;
using Evtero;
using XLog;
using Evtero.Ext.Utils;
using ReelsEngine.V2ToV3Migration;

#endregion

namespace ZALVETIA.Machines.Minigame.MiniGame9.MiniGame
{
    public class MiniGame9 : SmartMiniGamePlugin
    {
        /// <summary>
        /// Multiplier of the chosen room, taken from the response icons in the lobby or from the
        /// MULTIPLIERS list on restore; it is passed to the sub-game's Create and used in the
        /// finish formula.
        /// </summary>
        private int m_coefficent;
        private const string TEXT_PATTERN = "{0}.text";
        private const string TEXT_SELECTED_PATTERN = "{0}selected.text";
        private const string TEXT_SELECTED_BORDER_PATTERN = "{0}2selected.text";
        /// <summary>
        /// Sentinel meaning there is no room to restore, so the lobby is shown and its music plays.
        /// </summary>
        private const int RESTORE_LOBBY_ID = -1;
        private bool m_isInLobby;
        private bool m_showResult;
        private ActionActivator m_actionActivator;
        private ISubGame9 m_subGame;
        /// <summary>
        /// Holds int.MinValue until a room is chosen; it selects the sub-game class in StartSubGame
        /// and the finish path.
        /// </summary>
        private int m_subId = int.MinValue;
        private int m_restoreSubGame = RESTORE_LOBBY_ID;
        /// <summary>
        /// Zero-length action created once by Transition; Start hooks a one-shot Done handler on it
        /// so SubGame3 can restore its results.
        /// </summary>
        private ActionActivator m_actionActivatorForHole;

        public MiniGame9(IGameService gameService, MinigameStartParams startParams,
            IDispatcher dispatcher, SlotsGame game, IContentManager commonContentManager)
            : base(1, 9, gameService, startParams, dispatcher, game, commonContentManager)
        {
            m_isInLobby = true;
            _currRound = 0;
        }

        protected override string GetRoundPath()
        {
            // Lobby content lives under the bonus path; after the lobby, the room's own path is
            // used, so m_subGame must already be set.
            return m_isInLobby ? _bonusPath + "/lobby/" : m_subGame.ContentPath;
        }

        protected override string GetSelectionsPattern(int forRound)
        {
            return "{0}.button";
        }

        protected override int GetSelectionsAvailable(int forRound)
        {
            return 3;
        }

        protected override void HandleRestore(BonusLevelResponse bonusStartGameMessage)
        {
            // For a restored game, the room index picks its multiplier, e.g. NUMBER_OF_ROOM 2 with
            // MULTIPLIERS [3, 5, 10] gives 10; otherwise IsRestored is cleared so the rest of the
            // flow runs as a fresh game.
            if (bonusStartGameMessage.GetAdditionalValue("IS_BONUS_GAME_RESTORED", false))
            {
                m_restoreSubGame = bonusStartGameMessage.GetAdditionalValue("NUMBER_OF_ROOM", 0);
                var bonusMultipliers = bonusStartGameMessage.GetAdditionalValueList<int>("MULTIPLIERS");
                m_coefficent = bonusMultipliers[m_restoreSubGame];
            }
            else
                _startParams.IsRestored = false;
        }

        /// <summary>
        /// Left empty so the base class writes no total-win text for this game.
        /// </summary>
        protected override void UpdateTotalWinText()
        {
        }

        protected override SceneObject BuildMainScene()
        {
            // Restoring into a room skips the lobby: a round content manager is created and the
            // room's state is requested at once, then whatever _mainScene holds is returned.
            if (_startParams.IsRestored && m_restoreSubGame != RESTORE_LOBBY_ID)
            {
		m_isInLobby = false;
                _roundContentManager = CreateManagedContentManager(_game.Platform, _globalContentManager,
                    this.GetPackageName());
                SendSubgameRestoreRequest(m_restoreSubGame);
                return _mainScene;
            }
            return base.BuildMainScene();
        }

        protected override void SetRestoreParam(bool restore)
        {
        }

        private void Transition(object sender, EventArgs e)
        {
            // Only one activator is ever created; later AnimationTransition events leave the
            // existing one in place.
            if (m_actionActivatorForHole != null) return;

            m_actionActivatorForHole = new ActionActivator(_game.FramePulse, new EmptyIntervalAction(0));
        }

        protected override void OnStartBtnPressed()
        {
            base.OnStartBtnPressed();
            // Relies on Create having called Transition, so the activator is not null here.
            m_actionActivatorForHole.Start();
        }

		protected override SceneObject CenterScene(SceneObject scene)
		{
			// Only for a finished thimble room (m_subId 1) on a 480-high screen, x is fixed at 65
			// and Y is kept, instead of the base centring.
			if (m_isMinigameFinished && m_subId == 1 && Utils.CoordinateSystem.Height == 480)
			{
				scene.TransformModel.Position = new Vector2D(65, scene.TransformModel.Position.Y);
				Utils.FixSlotCoordinateSystemPosition(scene);				
				return scene;
			}
			
			return base.CenterScene(scene);
		}
		
        public override void Create()
        {
            base.Create();

            // Creates the hole activator before Start and OnStartBtnPressed use it.
            Transition(this, EventArgs.Empty);
        
	}

        public override void Start()
        {
            // The lobby music plays only when no room is being restored.
            if (m_restoreSubGame == RESTORE_LOBBY_ID)
                _soundManager.Play("bg_music", true);

            if (m_actionActivatorForHole != null)
            {
                // The handler runs once when the zero-length action completes; only a SubGame3
                // room restores results, and other rooms ignore it.
                EventUtils.SubscribeFireOnceEvent(
                    a => m_actionActivatorForHole.Action.Done += a,
                    a => m_actionActivatorForHole.Action.Done -= a,
                    () =>
                    {
                        var sg3 = m_subGame as SubGame3;
                        if (sg3 != null) sg3.RestoreResults();
                    });
                m_actionActivatorForHole.Start();
            }
        }

        protected override void OnItemSelected(int selection)
        {
            MiniGamePlugin.Log.Debug("OnItemSelected: selection=" + selection +
                                     (_cheatOnNextSelection ? " (cheating)" : ""));

            // A lobby pick locks the controls and records the room index before the base class
            // sends the request.
            if (m_isInLobby)
            {
                EnableControls(false);
                _soundManager.Play("item_win");
                m_subId = selection;
            }

            base.OnItemSelected(selection);
        }

        private void SendSubgameRestoreRequest(int subId)
        {
            EnableControls(false);

            if (m_showResult) coefficients();

            // The old main scene is removed before the room's response builds a new one.
            if (_mainScene != null) RemoveFromMainScene(_mainScene, true);
            try
            {
                // Blocks on the result; a failed or cancelled request surfaces from Result as
                // AggregateException, which is swallowed, so no response is processed.
                var task = _requestFacade.CallAndRepeatWhileFails(() =>
                    _gameService.BonusAsync<BonusLevelResponse>(subId, _subGameId), CancellationToken);

                OnResponse(task.Result, subId);
            }
            catch (AggregateException) { }
        }

        protected override void RollbackSelectionChanges(int userSelection, int localSelection)
        {
            // In the lobby there is no sub-game, so nothing is rolled back.
            if (m_subGame != null)
                m_subGame.RollbackSelectionChanges(userSelection, localSelection);
        }

        protected override void ProcessResponse(BonusLevelResponse response, int localSelection)
        {
            if (m_isInLobby)
            {
                EnableControls(false);

                // Only the first animation of each lobby tween file is used.
                var animationText = _roundContentManager.Load<Animation[]>(GetRoundPath() + "text.tween")[0];
                var animationChoose = _roundContentManager.Load<Animation[]>(GetRoundPath() + "flashing.tween")[0];
                var actionsWithoutWinText = new List<AbstractIntervalAction>(2);

                AbstractIntervalAction winTextAction = null;
                AbstractIntervalAction winTextBorderAction = null;
                AbstractIntervalAction chooseAction = null;
                // Of the three items, the selected one gets its multiplier text, a border text and
                // a flash; each other item reveals its own multiplier over 1500 ms inside one
                // parallel group.
                for (var i = 0; i < 3; i++)
                    if (i == localSelection)
                    {
			// With icons [2, 5, 3] and selection 1, the multiplier is 5, shown as "x5" on
			// "2selected.text" and "22selected.text", because IDs are 1-based.
			m_coefficent = (int)response.icons[localSelection];
                        var localTextSelectedSceneObject =
                            Scene.FindById<BitmapTextSceneObject>(string.Format(TEXT_SELECTED_PATTERN, localSelection + 1));
                        var localTextSelectedBorderSceneObject =
                            Scene.FindById<BitmapTextSceneObject>(string.Format(TEXT_SELECTED_BORDER_PATTERN, localSelection + 1));
                        winTextAction = BuildAction(localTextSelectedSceneObject, animationText);
                        winTextAction.DurationInMilliseconds = 1000;
                        winTextAction.Beginning += () => localTextSelectedSceneObject.TextRenderer.Text = "x" + m_coefficent;
                        winTextBorderAction = BuildAction(localTextSelectedBorderSceneObject, animationText);
                        winTextBorderAction.DurationInMilliseconds = 1000;
                        winTextBorderAction.Beginning += () => localTextSelectedBorderSceneObject.TextRenderer.Text = "x" + m_coefficent;

                        chooseAction = BuildAction(localTextSelectedBorderSceneObject, animationChoose);
                    }
                    else
                    {
                        var coefTextSceneObject = Scene.FindById<BitmapTextSceneObject>(
                            string.Format(TEXT_PATTERN, i + 1));
                        var action = BuildAction(coefTextSceneObject, animationText);
                        // Copies the loop index so each lambda reads its own item's icon when its
                        // action begins.
                        var closureIndex = i;
                        action.Beginning += () =>
                            coefTextSceneObject.TextRenderer.Text = "x" + (int)response.icons[closureIndex];
                        action.DurationInMilliseconds = 1500;
                        actionsWithoutWinText.Add(action);
                    }

                var actionWithoutWinTextGroup = new ParallelInterval(actionsWithoutWinText);
                var waitAction = new EmptyIntervalAction(0) {DurationInMilliseconds = 2000};

                // After the two-second wait, the lobby activator and scene are dropped, the lobby
                // flag is cleared, and the room starts unless the game was disposed meanwhile.
                waitAction.Done += () =>
                {
                    if (m_actionActivator != null)
                    {
                        m_actionActivator.Stop();
                        m_actionActivator = null;
                        RemoveFromMainScene(_mainScene, true);
                        _mainScene = null;
                    }
                    m_isInLobby = false;
                    if (!IsDisposed) StartSubGame(response, localSelection);
                };

                // Order: selected text and border together for 1 s, then the flash, then the other
                // items, then the 2 s wait.
                m_actionActivator = new ActionActivator(_game.FramePulse,
                    new SequenceInterval(new ParallelInterval(winTextAction, winTextBorderAction), 
                                         new ParallelInterval (chooseAction), actionWithoutWinTextGroup,
                                         waitAction));

                m_actionActivator.Start();
            }
            else
            {
                 // The first response of a restored room arrives with no sub-game yet, so the
                 // selection becomes the room index and the room is built from it.
                 if (_startParams.IsRestored && m_subGame == null)
                 {
                     m_subId = localSelection;
                     StartSubGame(response, localSelection);
                 }
                 else
                 {
                        // On the final response, Finish is queued with a 3000 ms delay on the
                        // room's AnimationFinished; it is hooked before ShowResult so it is in
                        // place when that animation ends.
                        if (m_isMinigameFinished)
                                m_subGame.AnimationFinished += (sender, args) =>
                                    Finish(new FinishResult(response.totalWin, response.totalbet, true, true), 3000);

                     m_subGame.ShowResult(response, localSelection);
                 }
            }
        }

        private void StartSubGame(BonusLevelResponse response, int localSelection)
        {
            ISubGame9 subGame = null;
            // Room 0 is SubGame1, 1 is ThimbleGame (given the selection), 2 is SubGame3.
            switch (m_subId)
            {
                case 0:
                    subGame = new SubGame1();
                    break;
                case 1:
                    subGame = new ThimbleGame(localSelection);
                    break;
                case 2:
                    subGame = new SubGame3();
                    break;
            }
            // _currRound becomes the selection plus one.
            _currRound = localSelection + 1;
            m_subGame = subGame;

            // Picks inside the room come back through OnItemSelected; with m_isInLobby false they
            // pass straight to the base class.
            subGame.ItemSelected +=
                (s, e) => OnItemSelected(e.Selection);

            subGame.AnimationTransition += Transition;
            subGame.Create(_game, _roundContentManager, response, _startParams, m_coefficent);
            // On restore no lobby scene exists, so the room's scene becomes the main scene.
            if (_mainScene == null) _mainScene = subGame.Scene;
            // Only iPad or 960-wide screens are re-centred and have their position fixed.
            if (Utils.IsIPad || Utils.CoordinateSystem.Width == 960)
            {
                subGame.Scene.CenterScene(_game);
                Utils.FixSlotCoordinateSystemPosition(subGame.Scene);
            }
            _rootScene.AddChild(subGame.Scene);
            // A restored room never started the lobby music, so it is stopped only in a fresh
            // game.
            if (!_startParams.IsRestored) _soundManager.Stop("bg_music");
            subGame.Start();
        }

        protected override void ShowFinishScreen(FinishResult result)
        {
            // The room's own sound manager may be null; its music is stopped only when one exists.
            if (m_subGame.Manager != null)
                m_subGame.Manager.Stop("bg_music");
            base.ShowFinishScreen(result);
        }

        private AbstractIntervalAction BuildAction(SceneObject targetScObj, Animation targetAnimation)
        {
            return Utils.BuildAction(targetScObj, targetAnimation, new ActionBuilder(), Scene.Game);
        }

        protected override string GetFinishPath(int forRound, bool isWinning)
        {
            // The round argument is ignored: room 0 gives "bonus/round1/win/", room 2 gives
            // "bonus/round3/win/".
            var round = m_subId + 1;
            return "bonus/round" + round + "/win/";
        }

        private void coefficients()
        {
            m_showResult = true;
        }

        public override void Destroy()
        {
            base.Destroy();
            if (m_subGame != null)
                m_subGame.Destroy();
        }

        protected override void FillFininshScreenFormula(FinishResult result, BitmapTextSceneObject textFormula)
        {
            // Without an initial bet the text is left unchanged; otherwise win 3000, bet 100 and
            // multiplier 5 give "6 x 5 x 100 = 3000".
            if (Math.Abs(result.initialBet) > 0)
            {
                textFormula.TextRenderer.Text = (result.totalWin / (result.initialBet*m_coefficent))
                                                    .StringSeparatedByCommaFromNumber() + " x " + m_coefficent
                                                    .StringSeparatedByCommaFromNumber() + " x " + result.initialBet
                                                    .StringSeparatedByCommaFromNumber() +
                                                " = " + result.totalWin.StringSeparatedByCommaFromNumber();
            }
        }
    }

    /// <summary>
    /// Carries the index picked inside a room; StartSubGame forwards it to OnItemSelected.
    /// </summary>
    public class ItemSelectedEventArgs : EventArgs
    {
        public int Selection { get; private set; }

        public ItemSelectedEventArgs(int index)
        {
            Selection = index;
        }
    }
}
