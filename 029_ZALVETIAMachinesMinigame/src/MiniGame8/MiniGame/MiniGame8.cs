/*
 * Runs a bonus plugin that opens on a lobby screen and then swaps in a SubGame scene. The swap
 * happens after the first server response, or at once when the start message carries icons or
 * values. m_isInLobby selects the round content path and decides whether a response enters the sub
 * game or is shown as a pick result. Picks flow from SubGame.ItemSelected back into
 * OnItemSelected, and from there to the base class. The sub game's ControlsEnabled and
 * AnimationFinished events switch this plugin's controls. On the finishing response, Finish is
 * chained to the last reveal animation.
 */
using ZALVETIA.Machines.Minigame.MiniGame;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Sound;
using Evtero.Content;
using Evtero.Scene.V1;
using Evtero.Scene.V2;
using Evtero.Scene.V2.Widgets;
using Slots.Common;
using Slots.Common.Screen;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Slots.Common.Plugin;

namespace ZALVETIA.Machines.Minigame.MiniGame8.MiniGame
{
    public class MiniGame8 : SmartMiniGamePlugin
    {
        private bool m_isInLobby;
        private SubGame m_subGame;
        private VideoSceneObject m_lobbyVideo;

        /// <summary>
        /// Starts in the lobby at round zero; m_isInLobby stays true until GoToSubGame runs.
        /// </summary>
        public MiniGame8(IGameService gameService, MinigameStartParams startParams, IDispatcher dispatcher, SlotsGame game, IContentManager commonContentManager)
            : base(1, 8, gameService, startParams, dispatcher, game, commonContentManager)
        {
            m_isInLobby = true;
            _currRound = 0;
        }

        /// <summary>
        /// In the lobby, content comes from the bonus lobby folder. Afterwards the sub game's fixed
        /// path is used, so m_subGame must exist whenever m_isInLobby is false.
        /// </summary>
        protected override string GetRoundPath()
        {
            if (m_isInLobby)
            {
                return _bonusPath + "/lobby/";
            }
            return m_subGame.GetContentPath();
        }

        /// <summary>
        /// Winning and losing both use the same finish content.
        /// </summary>
        protected override string GetFinishPath(int forRound, bool isWinning)
        {
            return "bonus/lose/";
        }

        protected override int GetSelectionsAvailable(int forRound)
        {
            return 3;
        }

        protected override string GetSelectionsPattern(int forRound)
        {
            return "{0}.button";
        }

        protected override void HandleRestore(BonusLevelResponse bonusStartGameMessage)
        { }
      	  protected override Evtero.Scene.V2.SceneObject CenterScene(Evtero.Scene.V2.SceneObject scene)
        {
            return base.CenterScene(scene);
        }

        public override void Start()
        {
            if (m_lobbyVideo != null)
            {
                m_lobbyVideo.VideoPlayer.Start(0);
                m_lobbyVideo = null;
            }
            // A start message with neither icons nor values starts the plugin normally in the
            // lobby. Any icons or values jump straight into the sub game, and base.Start is
            // skipped.
            if (_bonusStartGameMessage != null)
            {
                var r = _bonusStartGameMessage;
                if (r.icons == null && r.values == null)
                {
                    base.Start();
                    return;
                }
                GoToSubGame(_game, _roundContentManager, _bonusStartGameMessage, _startParams);
                return; // Здесь так задумано. Стартовать этот плагин нельзя в любом случае.
            }
            base.Start();
        }

        protected override SceneObject BuildMainScene()
        {
            SceneObject main = base.BuildMainScene();
            return main;
        }

        protected override SceneObject BuildFinishScene(bool isWinning)
        {
            var scene = base.BuildFinishScene(isWinning);
            
            return scene;
        }

        protected override void UpdateTotalWinText()
        {
        }

        /// <summary>
        /// Logs the pick and lets the base class handle it, then stops the "bg_music" track; the
        /// sub game plays its own "bg_music_game" track.
        /// </summary>
        protected override void OnItemSelected(int selection)
        {
            MiniGamePlugin.Log.Debug(string.Format("OnItemSelected: selection={0}", selection) + (_cheatOnNextSelection ? " (cheating)" : ""));
            base.OnItemSelected(selection);
            _soundManager.Stop("bg_music");
        }

        /// <summary>
        /// Only the sub game has selectable photos, so rollbacks while in the lobby are ignored.
        /// </summary>
        protected override void RollbackSelectionChanges(int userSelection, int localSelection)
        {
            if (!m_isInLobby && m_subGame != null)
                m_subGame.RollbackSelectionChanges(userSelection, localSelection);
        }

        protected override void ProcessResponse(BonusLevelResponse response, int localSelection)
        {
            // In the lobby, a response means entering the sub game. IsRestored is cleared so that
            // SubGame.Create shows the risk label and enables picks, instead of storing the
            // response for a replay.
            if (m_isInLobby)
            {
                _startParams.IsRestored = false;
                GoToSubGame(_game, _roundContentManager, response, _startParams);
            }
            else
            {
                if (m_isMinigameFinished)
                {

                    // Subscribed before ShowResult so the handler is in place when the final
                    // reveal sequence ends. Finish then receives the response's total win and
                    // total bet with a 3000 delay.
                    m_subGame.AnimationFinished += () =>
                        Finish(new FinishResult(response.totalWin, response.totalbet, true, true), 3000);
                }
                    
                m_subGame.ShowResult(response, m_isMinigameFinished);

            }
        }

        /// <summary>
        /// The events are subscribed before Create because Create can raise ControlsEnabled
        /// immediately, and SubGame raises its events without null checks. The scene is centered
        /// and added before the lobby scene is removed.
        /// </summary>
        private void GoToSubGame(SlotsGame game, IContentManager roundContentManager, BonusLevelResponse bonusStartGameMessage, MinigameStartParams startParams)
        {
            m_isInLobby = false;
            m_subGame = new SubGame();
            m_subGame.ItemSelected += OnItemSelected;
            // Re-enables controls after the final reveal; ProcessResponse may attach Finish to the
            // same event.
            m_subGame.AnimationFinished += () => EnableControls(true);
            m_subGame.ControlsEnabled += EnableControls;
            m_subGame.Create(game, roundContentManager, bonusStartGameMessage, startParams);
            m_subGame.Scene.CenterScene(_game);
            m_subGame.Scene.FixSlotCoordinateSystemPosition();
            _rootScene.AddChild(m_subGame.Scene);
            if (_mainScene != null)
                RemoveFromMainScene(_mainScene, true);
            // Controls stay off during the swap, and SubGame.Start re-enables them. The base
            // selection controls are cleared because the sub game wires its own photo buttons.
            EnableControls(false);
            _selectionControls.Clear();
            m_subGame.Start(_soundManager);
        }

        /// <summary>
        /// Base teardown runs first, then the sub game stops its animation, music and scene if one
        /// was ever created.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();
            if (m_subGame != null)
                m_subGame.Destroy();
        }
    }
}
