/*
 * Runs a bonus minigame that opens on an intro lobby round and, once the player's pick comes back
 * in the response, swaps in one of three round classes chosen from that pick. Create either builds
 * the lobby or, for a restored game, jumps straight to the saved round. ProcessResponse hooks the
 * current round's FinishAnimationCompleted so the lobby hands off to GoToRound and a finished game
 * hands off to the finish handler, then starts the round's result animation. GoToRound builds the
 * new round before disposing the old one and shares _currRound, m_currentRound and the root scene
 * with the rest of the plugin.
 */
using System;
using ZALVETIA.Machines.Minigame.MiniGame;
using ZALVETIA.Machines.Minigame.SmartMiniGameV2;
using ZALVETIA.Machines.Sound;
using ZALVETIA.Machines.Shared;
using Evtero.Components;
using Evtero.Content;
using Evtero.Events;
using Evtero.Scene.V2;
using Evtero.Tools;
using Evtero.Utils;
using Evtero.Xml;
using Slots.Common;
using Slots.Common.Screen;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Slots.Common.Plugin;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Minigame.MiniGame16.MiniGame
{
    public class MiniGame16 : SmartMiniGamePluginV2
    {
        public MiniGame16(IGameService gameService, MinigameStartParams startParams, IDispatcher dispatcher, SlotsGame game, IContentManager commonContentManager) : base(1, 16, gameService, startParams, dispatcher, game, commonContentManager) { }

        protected override bool NeedCenterStartScreen => false;

        public override void Create()
        {
            base.Create();

            // A fresh game whose response has neither values nor zIcons starts on the lobby, and a
            // restored game resumes the round recorded in the start message. Any other case keeps
            // whatever m_currentRound already holds.
            if (m_isMinigameRestored == false && m_response.values == null && m_response.zIcons == null)
            {
                CreateRound();
            }
            else if (m_isMinigameRestored)
            {
                GoToRound(_bonusStartGameMessage, _bonusStartGameMessage.userSelection);
            }

            // Runs after both branches, so m_currentRound must be non-null here whichever path was
            // taken.
            m_currentRound.IsWon = true;
        }

        private void CreateRound()
        {
            // Stays null when no config file is loaded, and LobbyRound then receives a null node.
            XmlNode roundNode = null;

            if (m_configFile != null)
            {
                roundNode = m_configFile.Root.Element("intro");
            }

            m_currentRound = new LobbyRound(_game, "bonus/intro/scene.object", roundNode, 1);
            m_currentRound.Create(_roundContentManager, m_response, _soundManager, _startParams);

            m_currentRound.RoundItemSelected += RoundItemSelected;

            CenterScene(m_currentRound.Scene as SceneObject);
            _rootScene.AddChild(m_currentRound.Scene);
        }

        /// <summary>
        /// When the server's recorded pick differs from the local one, the local item is made
        /// touchable again and the server's item is locked, so the board matches the pick that
        /// counts. Equal picks, a null round or a round that ignores user selection leave the items
        /// as they are.
        /// </summary>
        protected override void RollbackSelectionChanges(int userSelection, int localSelection)
        {
            if (m_currentRound != null && m_currentRound.IgnoreUserSelection == false && userSelection != localSelection)
            {
                m_currentRound.GetItemByIndex(localSelection).IsTouchable = true;
                m_currentRound.GetItemByIndex(userSelection).IsTouchable = false;
            }
        }

        protected override string GetRoundPath()
        {
            return "bonus/intro/";
        }

        protected override void ProcessResponse(BonusLevelResponse response, int localSelection)
        {
            // The lobby's finish animation leads on to the real round. FinishLobbyRound removes
            // itself so later rounds don't trigger it.
            if (m_currentRound is LobbyRound)
            {
                m_currentRound.FinishAnimationCompleted += FinishLobbyRound;
            }

            // Both handlers can be attached to the same round at once.
            if (m_isMinigameFinished)
            {
                m_currentRound.FinishAnimationCompleted += CurrentRoundOnFinishAnimationCompleted;
            }

            m_currentRound.StartSelectedAnimation(localSelection, response, m_isMinigameFinished);
        }

        private void FinishLobbyRound(object sender, EventArgs eventArgs)
        {
            m_currentRound.FinishAnimationCompleted -= FinishLobbyRound;

            // The next round comes from the response's userSelection, not from the local pick.
            GoToRound(m_response, m_response.userSelection);
        }

        protected override void Finish(FinishResult result, double delay = 2000)
        {
            // Controls stay off in both branches. A null result skips the finish screen and asks
            // for the minigame to close.
            EnableControls(false);

            if (result != null)
            {
                OnGameFinished(result.totalWin);
                BuildDelayedAction(() => { ShowFinishScreen(result); }, delay);
            }
            else
            {
                FireCloseRequest(new CloseRequestEventArgs(null));
            }
        }

        protected override SceneObject CenterScene(SceneObject scene)
        {
            Utils.CenterScene(scene, _game);
            Utils.FixSlotCoordinateSystemPosition(scene);

            return scene;
        }

        protected override void GoToRound(BonusLevelResponse response, int localSelection)
        {
            XmlNode roundNode = null;
            // The zero-based pick maps to a one-based round number: 0 gives round 1, 1 gives
            // Round2 and 2 gives Round3. Any other value falls to the default branch, so selection
            // 3 would build Round1 from bonus/round4/scene.object and read config element round4.
            _currRound = localSelection+1;

            if (m_configFile != null)
            {
                roundNode = m_configFile.Root.Element("round" + _currRound);
            }

            var oldRound = m_currentRound;
            // On restore the stored bonusRound is used. Otherwise n is the icon under the server's
            // userSelection, cast to int. Round2 does not take n and reads the same values itself.
            var n = (int)(m_isMinigameRestored ? response.bonusRound : response.icons[response.userSelection]);

            switch (_currRound)
            {
                case 2:
                    m_currentRound = new Round2(_game, string.Format("bonus/round{0}/scene.object", _currRound), roundNode);
                    break;
                case 3:
                    m_currentRound = new Round3(_game, string.Format("bonus/round{0}/scene.object", _currRound), roundNode, n);
                    break;
                default:
                    m_currentRound = new Round1(_game, string.Format("bonus/round{0}/scene.object", _currRound), roundNode, n);
                    break;
            }

            if (m_currentRound != null)
            {
                m_currentRound.Create(_roundContentManager, response, _soundManager, _startParams);
                m_currentRound.RoundItemSelected += RoundItemSelected;

                // The new round is created and hooked before the old one is detached and disposed.
                // The old round's handler is removed so a late event from it can't reach
                // RoundItemSelected.
                if (oldRound != null)
                {
                    RemoveFromMainScene(oldRound.Scene as SceneObject, true);
                    oldRound.RoundItemSelected -= RoundItemSelected; 
                    oldRound.Dispose();
                }

                EnableControls(false);

                if (_selectionControls != null)
                {
                    _selectionControls.Clear();
                }

                _rootScene.AddChild(m_currentRound.Scene);

                if (_soundManager != null)
                {
                    // Background track named after the round number, e.g. round2_bg.
                    _soundManager.Play(string.Format("round{0}_bg", _currRound));
                }
            }
        }

        protected override void OnItemSelected(int selection)
        {
            base.OnItemSelected(selection);
            _soundManager.Play("item_selected");
        }

        protected override string GetFinishPath(int forRound, bool isWinning)
        {
            // The same folder is used for every round and outcome.
            return "bonus/win/";
        }
    }
}
