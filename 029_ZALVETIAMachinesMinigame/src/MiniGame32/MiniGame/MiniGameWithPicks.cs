/*
 * Runs a minigame that opens with a lobby pick and then moves to a numbered round with a pick
 * counter. Create either builds the lobby, replays a saved lobby pick, or jumps straight to the
 * restored round. A lobby pick subscribes GotoNextRound, which swaps the lobby for the round
 * chosen by userSelection once the lobby's finish animation completes. _currRound chooses the
 * round scene, its music and its number.
 */
using ReelsEngine.V2ToV3Migration;
using System;
using System.Linq;
using ZALVETIA.Machines.Minigame.SmartMiniGameV2;
using Slots.Common;
using Slots.Common.Screen;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Slots.Common.Plugin;
using Evtero.Ext.Utils;
using Evtero.Xml;
using Evtero.Content;

namespace ZALVETIA.Machines.Minigame.MiniGame32.MiniGame
{
    public class MiniGameWithPicks : SmartMiniGamePluginV2
    {
        protected bool m_isNeedInitExecuter;

        protected MiniGameWithPicks(int gameId, int gameSubId, IGameService gameService,
            MinigameStartParams startParams, IDispatcher dispatcher, SlotsGame game, IContentManager commonContentManager)
            : base(gameId, gameSubId, gameService, startParams, dispatcher, game, commonContentManager)
        {
        }

        public override void Create()
        {
            base.Create();

            if (m_isMinigameRestored)
            {
                // A restore with no icons and no values means the lobby pick was made but the
                // round never started, so the saved room and fail counts are written into the
                // response and the lobby pick is replayed.
                if (m_response.icons == null && m_response.values == null)
                {
                    CreateLobbyRound();
                    m_currentRound.SetRoundTouchable(false);
                    m_response.userSelection = m_response.GetAdditionalValue("NUMBER_OF_ROOM",0);
                    m_response.icons = m_response.GetAdditionalValueList<int>("FAILS").Select(x => (long) x).ToList();
                    m_currentRound.FinishAnimationCompleted += GotoNextRound;
                    m_currentRound.StartSelectedAnimation(m_response.userSelection, m_response);
                }
                else
                {
                    // The saved room index is zero-based while rounds start at 1, e.g. room 1
                    // opens round 2.
                    _currRound = m_response.GetAdditionalValue("NUMBER_OF_ROOM", 0) + 1;
                    CreateRound();
                    m_currentRound.Restore(m_response);
                }
            }
            else
            {
                CreateLobbyRound();
            }
        }

        private void GotoNextRound(object sender, EventArgs eventArgs)
        {
            // Detached first so the handler runs once per lobby pick.
            m_currentRound.FinishAnimationCompleted -= GotoNextRound; 
            _currRound = m_response.userSelection + 1;
            //End current round
            var currentRound = m_currentRound;
            if (currentRound != null)
            {
                RemoveFromMainScene(currentRound.Scene, true);
                currentRound.Dispose();
            }
            //Start next round
            CreateRound();
            var picks = m_response.GetAdditionalValueList<int>("FAILS");
            // Uses the FAILS list for the chosen room if present, else the icon value at the same
            // index; either must have an entry at userSelection.
            m_currentRound.SetPicksCounter(picks?[m_response.userSelection] ?? (int)m_response.icons[m_response.userSelection]);
            if (m_isMinigameRestored && m_response.values != null)
            {
                m_currentRound.Restore(m_response);
            }
        }

        private void CreateLobbyRound()
        {
            var xmlNode = m_configFile?.Root.Element("intro");
            // A restored game loads the recovery variant of the intro scene.
            var lobbyRound = new LobbyRound(_game, m_isMinigameRestored ? "bonus/intro/scene_recovery.object" : "bonus/intro/scene.object", xmlNode, 1);
            if (m_isNeedInitExecuter)
            {
                lobbyRound.CreateLobby(_roundContentManager, m_response, _soundManager, _startParams, false, true);
            }
            else
            {
                ((Round)lobbyRound).Create(_roundContentManager, m_response, _soundManager, _startParams);
            }
            m_currentRound = lobbyRound;
            m_currentRound.RoundItemSelected += RoundItemSelected;
            _rootScene.AddChild(m_currentRound.Scene);
            _soundManager.Play("intro_bg_music");
        }

        private void CreateRound()
        {
            // Every round reads the "round1" config node; only the scene file and music vary, e.g.
            // _currRound 2 loads "scene2.object" and plays "round2_bg_music".
            XmlNode xmlNode = null;
            if (m_configFile != null)
            {
                xmlNode = m_configFile.Root.Element("round1");
            }
            var round =
                new KabukiRoundWithPicks(_game, GetRoundPath() + string.Format("scene{0}.object", _currRound),
                    xmlNode, _currRound);
            m_currentRound = round;
            // Touch is off while the round is created and wired up, and enabled only after its
            // scene is added.
            m_currentRound.SetRoundTouchable(false);
            m_currentRound.FinishAnimationCompleted += CurrentRoundOnFinishAnimationCompleted;
            m_currentRound.Create(_roundContentManager, m_response, _soundManager, _startParams);
            m_currentRound.RoundItemSelected += RoundItemSelected;
            _rootScene.AddChild(m_currentRound.Scene);
            m_currentRound.SetRoundTouchable(true);
            _soundManager.Stop("intro_bg_music");
            _soundManager.Play(string.Format("round{0}_bg_music", _currRound));
        }

        protected override void ProcessResponse(BonusLevelResponse response, int localSelection)
        {
            // A pick in the lobby arms GotoNextRound, so the lobby's finish animation leads into
            // the chosen round.
            if (m_currentRound is LobbyRound)
            {
                _currRound = localSelection;
                m_currentRound.FinishAnimationCompleted += GotoNextRound;
            }
            m_currentRound.StartSelectedAnimation(localSelection, response, m_isMinigameFinished);
        }
    }
}
