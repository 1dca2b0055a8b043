/*
 * Runs the Meowza minigame as two rounds sharing one content manager and root scene: a lobby round
 * loaded from one of six randomly chosen scenes, then the fail round. A fresh start shows the
 * lobby first, and the lobby's finish animation swaps in the fail round; a restored game skips the
 * lobby and replays saved picks on the fail round. ProcessResponse keeps the latest server
 * response in currentResponse. The fail round is created from that response, and FinishMiniGame
 * reads the totals from it once the fail round's finish animation completes.
 */
namespace ZALVETIA.Machines.Minigame.MiniGame34
{
    using System;
    using ZALVETIA.Machines.Minigame.MiniGame24;
    using ZALVETIA.Machines.Minigame.SmartMiniGameV2;
    using ZALVETIA.Machines.Shared;
    using Evtero.Content;
    using Evtero.Events;
    using Evtero.Fsm;
    using Evtero.Scene.V2;
    using Evtero.Xml;
    using ReelsEngine.V2ToV3Migration;
    using Slots.Common;
    using Slots.Common.Screen;
    using Slots.Common.API.Model.Machine;
    using Slots.Common.Machines;
    using Slots.Common.Plugin;
    using XLog;
    using Evtero.Ext.Utils;

    /// <summary>
    /// Meowza 30 minigame
    /// </summary>
    public class MiniGame34 : SmartMiniGamePluginV2
    {
        /// <summary>
        /// The response
        /// </summary>
        private BonusLevelResponse currentResponse;

        /// <summary>
        /// Initializes a new instance of the <see cref="MiniGame34" /> class.
        /// </summary>
        /// <param name="gameService">Game service instance</param>
        /// <param name="startParams">Minigame start params</param>
        /// <param name="dispatcher">Dispatcher instance</param>
        /// <param name="game">Slots game instance</param>
        /// <param name="commonContentManager">Common content manager instance</param>
        public MiniGame34(IGameService gameService, MinigameStartParams startParams, IDispatcher dispatcher, SlotsGame game, Evtero.Content.IContentManager commonContentManager)
            : base(1, 34, gameService, startParams, dispatcher, game, commonContentManager)
        {
        }

        /// <summary>
        /// Creates the loading screen.
        /// </summary>
        public override void CreateLoadingScreen()
        {
            var provider = this._game.GetContentProvider(this.GetPackageName());
            this._loadingScreen = new LoadingScreenV2(this._game, provider);
        }

        /// <summary>
        /// Creates animations
        /// </summary>
        public override void Create()
        {
            base.Create();

            // One content manager is created here and passed to both rounds.
            this._roundContentManager = this.CreateManagedContentManager(
                this._game.Platform, this._globalContentManager, this.GetPackageName());

            // Starts from the start message; ProcessResponse replaces it after each pick.
            this.currentResponse = this._bonusStartGameMessage;
            if (!this.m_isMinigameRestored)
            {
                // Start lobby round when it is a first game round
                this.StartLobbyRound();
            }
            else
            {
                // A restored game goes straight to the fail round, where saved picks are replayed.
                this.StartRoundWithFails();
            }
        }

        private void StartLobbyRound()
        {
            // Round index 0 selects the "round0" config element.
            this._currRound = 0;

            this.m_currentRound = new MeowzaLobbyRound(
                this._game, this.GetRoundPath() + this.GetRandomLobbySceneName(), this.GetRoundConfig(this._currRound), this._currRound);

            this.m_currentRound.RoundItemSelected += this.OnLobbyRoundItemSelected;

            // Fires once, so the swap to the fail round happens only after the lobby's first
            // finish.
            EventUtils.SubscribeFireOnceEvent(
                                        (EventHandler a) => this.m_currentRound.FinishAnimationCompleted += a,
                                        (EventHandler a) => this.m_currentRound.FinishAnimationCompleted -= a,
                                        this.StartRoundWithFails);

            this.m_currentRound.Create(this._roundContentManager, this.currentResponse, this._soundManager, this._startParams);
            this._rootScene.AddChild(this.m_currentRound.Scene);
        }

        private string GetRandomLobbySceneName()
        {
            // The upper bound is exclusive, so this picks one of scene_0 to scene_5.
            int sceneNumber = new Random().Next(0, 6);
            return string.Format("scene_{0}.object", sceneNumber);
        }

        /// <summary>
        /// Lobby round item selection handler
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="roundItemSelectedEventArgs">Event args instance</param>
        private void OnLobbyRoundItemSelected(object sender, RoundItemSelectedEventArgs roundItemSelectedEventArgs)
        {
            // Unsubscribed before forwarding so only the first lobby pick is passed on.
            m_currentRound.RoundItemSelected -= OnLobbyRoundItemSelected;
            RoundItemSelected(sender, roundItemSelectedEventArgs);
        }

        /// <summary>
        ///  Starts the main round 
        /// </summary>
        private void StartRoundWithFails()
        {
            Round prevRound = this.m_currentRound;
            this.m_currentRound = this.CreateRoundWithFail();
            // The lobby is disposed only after the new round exists; on the restore path the
            // previous round is null and nothing is removed.
            this.DestroyPreviousRound(prevRound);

            this._rootScene.AddChild(this.m_currentRound.Scene);

            this._soundManager.Play("start_bonus_song", true);

            // Replays picks only for a restored game that carries values.
            if (this.m_isMinigameRestored && this._bonusStartGameMessage.values != null)
            {
                this.m_currentRound.Restore(this._bonusStartGameMessage);
            }
        }

        /// <summary>
        /// Creates the main round 
        /// </summary>
        private Round CreateRoundWithFail()
        {
            this._currRound = 1;

            // Created with currentResponse, which on a fresh start is the lobby pick's response,
            // so its icons and selection set the allowed fails.
            Round newRound = new MeowzaRoundWithFail(
                this._game, this.GetRoundPath() + "scene.object", this.GetRoundConfig(this._currRound));

            newRound.Create(this._roundContentManager, this.currentResponse, this._soundManager, this._startParams);
            newRound.RoundItemSelected += this.RoundItemSelected;
            // The fail round's finish animation ends the whole minigame, once.
            EventUtils.SubscribeFireOnceEvent(
                                        (EventHandler a) => newRound.FinishAnimationCompleted += a,
                                        (EventHandler a) => newRound.FinishAnimationCompleted -= a,
                                        this.FinishMiniGame);

            // Touch is enabled here; on restore, Restore turns it off again until the replay
            // finishes.
            newRound.SetRoundTouchable(true);

            return newRound;
        }

        /// <summary>
        /// Finishes the minigame.
        /// </summary>
        private void FinishMiniGame()
        {
            // Guards against finishing twice or after disposal.
            if (this.m_currentRound == null || this.IsDisposed)
            {
                return;
            }

            this.m_currentRound.RoundItemSelected -= this.RoundItemSelected;
            // Reports the totals of the latest response; 4 * 1000 is passed as Finish's second
            // argument.
            this.Finish(new FinishResult(this.currentResponse.totalWin, this.currentResponse.totalbet, true, true), 4 * 1000);
        }

        private void StopBgSound()
        {
            if (m_currentRound == null || m_currentRound.Scene == null)
            {
                return;
            }

            // Sends "stop" to the current round's BGsound object, if it has a state machine.
            var soundObject = m_currentRound.Scene.FindById<SceneObject>("BGsound");
            var bgSoundStateMachine = soundObject.StateMachine;
            if (bgSoundStateMachine != null)
            {
                bgSoundStateMachine.SendEvent(new ParamEvent<string>("stop"));
            }
        }

        private void DestroyPreviousRound(IMiniGameRound prevRound)
        {
            // Nothing to remove when no round came before.
            if (prevRound == null)
            {
                return;
            }

            this.RemoveFromMainScene(prevRound.Scene, true);
            prevRound.Dispose();
        }

        private XmlNode GetRoundConfig(int roundIndex)
        {
            XmlNode config = null;

            if (this.m_configFile != null && this.m_configFile.Root != null)
            {
                // Elements are named by index, e.g. 1 gives "round1"; a missing file or root
                // yields null.
                config = this.m_configFile.Root.Element("round" + roundIndex);
            }

            return config;
        }

        /// <summary>
        /// Handle server response
        /// </summary>
        /// <param name="response">
        /// The response.
        /// </param>
        /// <param name="localSelection">
        /// User selection
        /// </param>
        protected override void ProcessResponse(BonusLevelResponse response, int localSelection)
        {
            // Stored before the round animates so later steps read this pick's totals.
            this.currentResponse = response;
            this.m_currentRound.StartSelectedAnimation(localSelection, response, this.m_isMinigameFinished);
        }
    }
}
