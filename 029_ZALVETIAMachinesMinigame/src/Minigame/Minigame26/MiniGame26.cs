/*
 * Runs a three-round bonus minigame. Round 0 is a ship lobby, round 1 a moving pick round and
 * round 2 a dragon lobby, and CreateRound builds each one from a "roundN" config element and a
 * scene resource. Create picks the starting round: either 0, or the round saved in a restored
 * response, whose saved selection it then replays. Responses arrive in ProcessResponse, which
 * hands the result to the current round. When that round's finish animation ends, the game either
 * finishes or GoToNextRound plays the old round's transition, disposes it and shows the new one.
 * Lobby rounds share one state-machine executor, copied from the first lobby created.
 */
using System;
using System.Linq;
using ContentSystem;
using ZALVETIA.Machines;
using ZALVETIA.Machines.Minigame.MiniGame;
using ZALVETIA.Machines.Minigame.SmartMiniGameV2;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Sound;
using Evtero;
using Evtero.Content;
using Evtero.Events;
using Evtero.Ext.Utils;
using Evtero.Fsm;
using Evtero.Resource.Scene.V2;
using Evtero.Scene.V2;
using Evtero.Scene.V2.Builders.V2;
using Evtero.Xml;
using ReelsEngine.V2ToV3Migration;
using EventArgs = System.EventArgs;

namespace ZALVETIA.Machines.Minigame.Minigame.Minigame26
{
    public class MiniGame26 : SmartMiniGamePluginV2
    {
        /// <summary>
        /// Executor copied from the first lobby round built; later lobby rounds are given this same
        /// copy instead of initialising their own.
        /// </summary>
        private StateMachineExecute m_executorStates;

        public MiniGame26(Slots.Common.Plugin.IGameService gameService, Slots.Common.Machines.MinigameStartParams startParams,
        Slots.Common.Screen.IDispatcher dispatcher, Slots.Common.SlotsGame game, IContentManager commonContentManager)
            : base(1, 26, gameService, startParams, dispatcher, game, commonContentManager) { }

        /// <summary>
        /// Starts at 0 and is decremented after each use, so the first round scene gets draw order
        /// 0, the next -1, and so on.
        /// </summary>
        private int m_drawOrderScene;

        public override void CreateLoadingScreen()
        {
            IContentProvider contentProvider = Utils.GetContentProvider(_game, "game26");
            _loadingScreen = new LoadingScreenV2(_game, contentProvider);
        }

        public override void Create()
        {
            _currRound = 0;
            base.Create();
            if (m_isMinigameRestored)
            {
                // LAST_ROUND is one-based here: a saved value of 3 gives _currRound 2, the dragon
                // round, and a saved 1 gives round 0.
                int lastRound = m_response.GetAdditionalValue("LAST_ROUND", 0);
                _currRound = lastRound - 1;
                CreateRound();

                // Lobby rounds replay the saved pick, while the pick round rebuilds its already
                // shown values through Restore.
                if (_currRound != 1)
                {
                    ChangeNameExecuterState();
                    int localSelection;
                    if (_currRound == 0)
                    {
                        // In the ship round the saved colour is the selection, and icons is
                        // rebuilt from the saved MULTIPLIERS list, widened to long, before the
                        // animation reads it.
                        int colorNumber = m_response.GetAdditionalValue("ITEM_COLOR", 0);
                        localSelection = colorNumber;
                        m_response.icons = m_response.GetAdditionalValueList<int>("MULTIPLIERS")
                            .Select(x => (long)x).ToList();
                    }
                    else
                    {
                        localSelection = m_response.GetAdditionalValue("NUMBER_OF_ROOM", 0);
                    }

                    m_currentRound.StartSelectedAnimation(localSelection, m_response);
                }
                else
                {
                    m_currentRound.Restore(m_response);
                }
            }
            else
            {
                _currRound = 0;
                CreateRound();
            }
            // Music tracks are keyed by round number, so the dragon round plays bg_music2;
            // GoToNextRound later stops the previous track.
            _soundManager.Play("bg_music" + _currRound, true, false);
        }

        private void CreateRound()
        {
            if (IsDisposed) return;

            XmlNode config = null;
            // Wraps past the last round: after round 2, GoToNextRound raises the counter to 3,
            // which restarts here at round 0.
            if (_currRound > 2) { _currRound = 0; }
            if (m_configFile != null)
            {
                config = m_configFile.Root.Element("round" + _currRound);
            }

            string sceneResources = string.Format("bonus/round/{0}_Scene.object", _currRound);
            if (_currRound != 1)
            {
                LobbyRound round;
                if (_currRound == 0)
                {
                    round = new MiniGame26SinbadShipsLobbyRound(_game, sceneResources, config, _currRound);
                }
                else
                {
                    round = new MiniGame26SinbadDragonLobbyRound(_game, sceneResources, config, _currRound);
                }

                // The intro is shown only for a fresh game with a zero amount, never on restore.
                var isNeedShowIntroScene = m_response.amount == 0 && !m_isMinigameRestored;
                if (m_executorStates == null)
                {
                    // The last argument tells the lobby to initialise its own executor; only the
                    // first lobby does this, and its copy is kept for reuse.
                    round.CreateLobby(_roundContentManager, m_response, _soundManager, _startParams, isNeedShowIntroScene, true);
                    m_executorStates = round.GetStateMachineExecute().Copy();
                }
                else
                {
                    round.CreateLobby(_roundContentManager, m_response, _soundManager, _startParams, isNeedShowIntroScene, false);
                    round.SetStateMachineExecute(m_executorStates);
                }
                m_currentRound = round;
            }
            else
            {
                var round = new MiniGame26RoundWithNDynamicChoise(_game, sceneResources, "bonus/cloud/cloudScene.object",
                    "bonus/cloud/kamScene.object", config, 0, 6, _currRound);
                m_currentRound = round;
                m_currentRound.Create(_roundContentManager, m_response, _soundManager, _startParams);
            }

            m_currentRound.RoundItemSelected += RoundItemSelected;
            // A new round starts untouchable; its start animation or GoToNextRound's transition
            // callback enables it later.
            m_currentRound.SetRoundTouchable(false);
            m_currentRound.FinishAnimationCompleted += CurrentRoundOnFinishAnimationCompleted;
            m_currentRound.Scene.DrawOrder = m_drawOrderScene--;

            _rootScene.AddChild(m_currentRound.Scene as SceneObject);
        }

        protected override void RoundItemSelected(object sender, RoundItemSelectedEventArgs e)
        {
            // The pick round reports its own running pick count rather than the event data, so
            // OnItemSelected gets 0 for the first pick, 1 for the second, and so on.
            var round = m_currentRound as MiniGame26RoundWithNDynamicChoise;
            if (round != null) { OnItemSelected(round.SelectedIndex); return; }

            base.RoundItemSelected(sender, e);
        }

        protected override void ProcessResponse(Slots.Common.API.Model.Machine.BonusLevelResponse response, int localSelection)
        {
            //Костыль
            double bet = m_response.amount;
            // Swaps amount and levelAmount before the round reads them; amount is cast to long, so
            // a levelAmount of 12.5 becomes 12.
            m_response.amount = (long)m_response.levelAmount;
            m_response.levelAmount = bet;

            // Renames the lobby executor state to RoundNSelected before the selected animation
            // runs; for the pick round it does nothing.
            ChangeNameExecuterState();
            m_currentRound.StartSelectedAnimation(localSelection, m_response, m_isMinigameFinished);
        }

        private void ChangeNameExecuterState()
        {
            (m_currentRound as LobbyRound)?.ChangeNameExecuterState("Round" + _currRound + "Selected");
        }

        private void GoToNextRound()
        {
            // Incremented before the transition callback runs, so the callback sees the new round
            // number; from 2 it becomes 3, and CreateRound wraps that to 0.
            _currRound++;

            var prevRound = m_currentRound;
            if (prevRound != null)
            {
                // The previous round is torn down only after its transitionState enter action
                // finishes, so its exit animation stays on screen while the next round is built
                // below.
                AbstractState stateTransition = prevRound.Scene.GetStateMachine()
                    .FindStateById<AbstractState>("transitionState");
                EventUtils.SubscribeFireOnceEvent(
                a => stateTransition.EnterAction.Done += a,
                a => stateTransition.EnterAction.Done -= a, () =>
                {
                    if (IsDisposed)
                        return;

                    prevRound.RoundItemSelected -= RoundItemSelected;
                    prevRound.Scene.Visible = false;
                    RemoveFromMainScene(prevRound.Scene);
                    prevRound.Dispose();
                    prevRound = null;

                    if (_soundManager != null)
                    {
                        int indexSound;
                        // When the new round is 0, the track to stop is round 2's; otherwise it is
                        // the one just below, so moving to round 2 plays bg_music2 and stops
                        // bg_music1.
                        if (_currRound == 0){ indexSound = 2; } else { indexSound = _currRound - 1; }
                        _soundManager.Play("bg_music" + _currRound, true, false);
                        _soundManager.Stop("bg_music" + indexSound);
                    }

                    // Lobby rounds enable touch through their own start animation; the pick round
                    // is simply made touchable.
                    if (m_currentRound is LobbyRound currentSmartRound) { currentSmartRound.StartRoundAnimation(); }
                    else { m_currentRound.SetRoundTouchable(true); }
                });
                prevRound.Scene.GetStateMachine().SendEvent(new ParamEvent<string>(stateTransition.Id));
            }
            // Built right after the transition event is sent, so once the transition ends the
            // callback above finds the new round in m_currentRound.
            CreateRound();
        }

        protected override void CurrentRoundOnFinishAnimationCompleted(object sender, EventArgs e)
        {
            if (IsDisposed) return;

            // Unsubscribed first, so a second finish event from the same round cannot advance two
            // rounds.
            m_currentRound.FinishAnimationCompleted -= CurrentRoundOnFinishAnimationCompleted;
            if (m_isMinigameFinished)
            {
                // When the whole minigame is finished, the totals are reported through Finish with
                // a 2000 delay argument instead of moving to another round.
                Finish(new FinishResult(m_response.totalWin, m_response.totalbet, true, true), 2000);
            }
            else
            {
                GoToNextRound();
            }
        }
    }
}
