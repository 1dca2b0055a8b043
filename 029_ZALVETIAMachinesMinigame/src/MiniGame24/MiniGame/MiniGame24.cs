/*
 * Runs minigame 24 as a chain of rounds, shown one at a time in two alternating placeholders of a
 * shared placeholder scene. Each pick goes to the current RoundMG24. When that round's finish
 * animation completes, the plugin ends the game, advances to the next numbered round with a
 * placeholder transition, returns to round 1, or drops to round 0, the last round. The choice
 * depends on the selected icon, the round number and the icon count. Only the first round built
 * loads the scenario executor; the plugin keeps a copy and passes it to every later round.
 */
using System;
using System.IO;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Content;
using Evtero.Events;
using Evtero.Ext.Utils;
using Evtero.Fsm;
using Evtero.Resource.Scene;
using Evtero.Resource.Scene.V2;
using Evtero.Scene.V2;
using Evtero.Scene.V2.Builders;
using Evtero.Scene.V2.Builders.V2;
using Evtero.Tools;
using Evtero.V1;
using Evtero.Xml;
using ZALVETIA.Machines;
using ZALVETIA.Machines.Minigame;
using ZALVETIA.Machines.Minigame.MiniGame;
using ZALVETIA.Machines.Minigame.SmartMiniGameV2;
using ZALVETIA.Machines.Sound;
using Slots.Common;
using Slots.Common.Screen;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Slots.Common.Plugin;
using ZALVETIA.Machines.Shared;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Minigame.MiniGame24.MiniGame
{
    public class MiniGame24 : SmartMiniGamePluginV2
    {
        /// <summary>
        /// Copy of the first round's executor, handed by CreateRound to each later round.
        /// </summary>
        private StateMachineExecute m_executorStates;
        private SceneObject m_placeholdersScene;
        private SceneObject m_placeholder1;
        private SceneObject m_placeholder2;
        /// <summary>
        /// Set by the cheat hook; the next finish then advances as if the pick were non-zero, and
        /// the flag is cleared afterwards.
        /// </summary>
        private bool m_isCheatActive;

        private bool m_needInitExecuter = true;
        /// <summary>
        /// Which placeholder receives the next round; it is toggled on each forward transition so
        /// the old and new rounds sit in different placeholders.
        /// </summary>
        private bool m_isFirstPlaceholder = true;

        /// <summary>
        /// Draw order given to new round scenes; lowered to -1 only while building the round 1 that
        /// appears behind the old round.
        /// </summary>
        private int m_drawOrderScene = 1000;

        public MiniGame24(IGameService gameService, MinigameStartParams startParams, IDispatcher dispatcher, SlotsGame game, IContentManager commonContentManager) : base(1, 24, gameService, startParams, dispatcher, game, commonContentManager)
        {
        }

        protected override void ProcessResponse(BonusLevelResponse response, int localSelection)
        {
            // Runs before the animation starts so the round uses the GotoLastRound scenario.
            IsNeedChangeNameExecuter();
            m_currentRound.StartSelectedAnimation(localSelection, response, m_isMinigameFinished);
        }

        private void IsNeedChangeNameExecuter()
        {
            // A zero icon at the selected position in any round other than 0 switches the round to
            // the GotoLastRound scenario.
            if (m_response.icons[m_response.userSelection] == 0L && _currRound != 0)
            {
                (m_currentRound as RoundMG24).ChangeNameExecuterState("GotoLastRound");
            }
        }

        protected override void OnCheatActivated()
        {
            base.OnCheatActivated();
            m_isCheatActive = true;
        }

        protected override void CurrentRoundOnFinishAnimationCompleted(object sender, EventArgs eventArgs)
        {
            // Unsubscribed first so the old round cannot call this again; the new round subscribes
            // in CreateRound.
            m_currentRound.FinishAnimationCompleted -= new EventHandler(CurrentRoundOnFinishAnimationCompleted);

            if (m_isMinigameFinished)
            {
                Finish(new FinishResult(m_response.totalWin, m_response.totalbet, true), 2000);
                return;
            }

            // Held in a local so the lambdas below dispose the old round after m_currentRound has
            // moved on.
            Round nextRound = m_currentRound;
            nextRound.UpdateTotalWin(m_response);
            // Moves forward from any round except 0 and 5 when the pick is non-zero or a cheat is
            // active. Example: round 3 with a non-zero pick builds round 4 in the other
            // placeholder and swaps bg_music3 for bg_music4 when the placeholder animation ends.
            if (_currRound != 0 && _currRound != 5 && (m_response.icons[m_response.userSelection] != 0L || m_isCheatActive))
            {
                m_isFirstPlaceholder = !m_isFirstPlaceholder;

                _currRound++;
                m_currentRound = CreateRound();
                // If the new round went into placeholder1, anim2 plays; otherwise anim1 plays.
                AbstractState state = m_placeholdersScene.StateMachine.FindStateById<AbstractState>("anim" + (m_isFirstPlaceholder ? 2 : 1));
                // The old round stays visible until the transition state finishes entering; then
                // its removal, disposal and the music swap run once.
                EventUtils.SubscribeFireOnceEvent(a => state.EnterAction.Done += a, a => state.EnterAction.Done -= a, () =>
                {
                    RemoveFromMainScene(nextRound.Scene as SceneObject);
                    nextRound.RoundItemSelected -= RoundItemSelected;
                    nextRound.Dispose();
                    nextRound = null;
                    _soundManager.Stop("bg_music" + (_currRound - 1));
                    _soundManager.Play("bg_music" + _currRound, true);
                });
                m_placeholdersScene.StateMachine.SendEvent(new ParamEvent<string>(state.Id));
            }
            else
            {
                // With four icons in the response, play restarts at round 1 behind the old round;
                // the old round then plays its own anim2 and is removed when that ends.
                if (m_response.icons.Count == 4)
                {
                    _currRound = 1;
                    AbstractState state = nextRound.Scene.GetStateMachine().FindStateById<AbstractState>("anim2");
                    EventUtils.SubscribeFireOnceEvent(a => state.EnterAction.Done += a, a => state.EnterAction.Done -= a, () =>
                    {
                        _soundManager.Stop("bg_music" + 0);
                        RemoveFromMainScene(nextRound.Scene as SceneObject);
                        nextRound.RoundItemSelected -= RoundItemSelected;
                        nextRound.Dispose();
                        nextRound = null;
                    });

                    m_drawOrderScene = -1;
                    m_currentRound = CreateRound();
                    m_drawOrderScene = 1000;
                    nextRound.Scene.GetStateMachine().SendEvent(new ParamEvent<string>(state.Id));
                }
                else
                {
                    // Otherwise play drops to round 0 in the same placeholder, and the previous
                    // round number is kept so its music can be stopped.
                    int prevCurrentIndex = _currRound;
                    _currRound = 0;
                    m_currentRound = CreateRound();
                    // Here the plugin only waits for the new round's anim1 to finish entering
                    // before removing the old round and switching to bg_music0.
                    AbstractState state = m_currentRound.Scene.GetStateMachine().FindStateById<AbstractState>("anim1");
                    EventUtils.SubscribeFireOnceEvent(a => state.EnterAction.Done += a, a => state.EnterAction.Done -= a, () =>
                    {
                        RemoveFromMainScene(nextRound.Scene as SceneObject);
                        nextRound.RoundItemSelected -= RoundItemSelected;
                        nextRound.Dispose();
                        _soundManager.Play("bg_music" + 0, true);
                        _soundManager.Stop("bg_music" + prevCurrentIndex);
                    });
                }
            }
            m_isCheatActive = false;
        }

        public override void Create()
        {
            base.Create();

            _startParams.IsRestored = false;

            SceneResource placeholdersSceneRes = _roundContentManager.Load<SceneResource>(_bonusPath + "/placeholdersScene/scene.object");
            SceneBuilder placeholdersBuilder = new SceneBuilder(_game, _roundContentManager);
            m_placeholdersScene = placeholdersBuilder.BuildSceneObject<SceneObject>("root", placeholdersSceneRes);
            _rootScene.AddChild(m_placeholdersScene);

            m_placeholder1 = m_placeholdersScene.FindById<SceneObject>("placeholder1");
            m_placeholder2 = m_placeholdersScene.FindById<SceneObject>("placeholder2");

            // A restored game past round 1 steps back one round and replays the saved selection,
            // so the usual finish handler moves it forward again.
            if (m_isMinigameRestored && _currRound != 1)
            {
                _currRound--;
                m_currentRound = CreateRound();

                m_currentRound.SetRoundTouchable(false);
                IsNeedChangeNameExecuter();
                m_currentRound.StartSelectedAnimation(m_response.userSelection, m_response);
                _soundManager.Play("bg_music" + _currRound, true);
            }
            else
                m_currentRound = CreateRound();
        }

        /// <summary>
        /// Builds the round for the current _currRound, places it in the active placeholder and
        /// wires its events; the caller assigns m_currentRound.
        /// </summary>
        private Round CreateRound()
        {
            XmlNode m_configRoundNode = null;
            if (m_configFile != null)
            {
                m_configRoundNode = m_configFile.Root.Element("round");
            }

            RoundMG24 currentRound = new RoundMG24(_game, GetRoundPath() + "scene.object", m_configRoundNode, _currRound);
            currentRound.IsNeedBgMusicNotStart = true;

            // Round 0 runs the LastRound scenario instead of the default one.
            if (_currRound == 0)
                currentRound.ChangeNameExecuterState("LastRound");

            currentRound.CreateLobby(_roundContentManager, m_response, _soundManager, _startParams, true, m_needInitExecuter);
            currentRound.FinishAnimationCompleted += CurrentRoundOnFinishAnimationCompleted;

            AbstractAction emptyAction = new EmptyIntervalAction(0f);
            // The sound choice reads m_response and _currRound when the action begins, not when
            // the round is built; selections above 4 play nothing.
            emptyAction.Beginning += () =>
            {
                if (_soundManager != null)
                {
                    if (m_response.userSelection > 4)
                        return;

                    if (_currRound == 0)
                        _soundManager.Play(m_response.icons[m_response.userSelection] != 0L ? "itemWinLastRound" : "itemLoseLastRound", false);
                    else
                        _soundManager.Play(m_response.icons[m_response.userSelection] != 0L ? "item_win" : "item_lose", false);
                }
            };
            currentRound.AddActionIntoExecuter("ActionItemRun", emptyAction);

            // The first round builds the executor and the plugin stores a copy; each later round
            // receives that same stored copy instead of loading its own.
            if (!m_needInitExecuter)
            {
                currentRound.SetStateMachineExecute(m_executorStates);
            }
            else
            {
                m_executorStates = currentRound.GetStateMachineExecute().Copy();
                m_needInitExecuter = false;
            }

            currentRound.RoundItemSelected += RoundItemSelected;

            if (m_isFirstPlaceholder)
                m_placeholder1.AddChild(currentRound.Scene);
            else
                m_placeholder2.AddChild(currentRound.Scene);

            currentRound.Scene.DrawOrder = m_drawOrderScene;

            return currentRound;
        }
    }
}
