/*
 * Runs minigame 28 as a plugin with a single round. CreateLoadingScreen builds the loading screen
 * from a content provider. Create runs the base setup and then builds one RoundMG28 from the scene
 * under the round path and the "round" element of the config file. It subscribes to the round's
 * selection and finish events and adds the round's scene under the root scene. When the round's
 * finish animation completes, the round counter is set to 1 and the round is marked won only if
 * the response carries a nonzero jackpot, and then the base handler takes over.
 */
using ContentSystem;
using ZALVETIA.Machines.Minigame.MiniGame28.Plugin.MiniGame;
using ZALVETIA.Machines.Minigame.SmartMiniGameV2;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Sound;
using Evtero;
using Evtero.Content;
using Slots.Common;
using Slots.Common.Screen;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Slots.Common.Plugin;
using Evtero.Xml;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Minigame.MiniGame28.MiniGame
{
    public class MiniGame28 : SmartMiniGamePluginV2
    {
        #region Конструкторы по умолчанию

        /// <summary>
        /// The leading constants 1 and 28 go to the base constructor unchanged; the other arguments
        /// are passed through as received.
        /// </summary>
        public MiniGame28(IGameService gameService, MinigameStartParams startParams, IDispatcher dispatcher, SlotsGame game, IContentManager commonContentManager)
            : base(1, 28, gameService, startParams, dispatcher, game, commonContentManager)
        {
        }

        #endregion Конструкторы по умолчанию

        #region IPlugin Members

        public override void CreateLoadingScreen()
        {
            // Пришлось тащить из за него контент проведра
            IContentProvider contentProvider = Utils.GetContentProvider(_game, "game28");
            // The provider is fetched for "game28" and exists only to feed this loading screen.
            _loadingScreen = new LoadingScreenV2(_game, contentProvider);
        }

        public override void Create()
        {
            base.Create();
            // Runs after base.Create, so the round is built once the base setup has run.
            CreateRound();
        }

        #endregion IPlugin Members

        #region CreateRound

        private void CreateRound()
        {
            // When no config file is loaded, the round is constructed with a null config node.
            var roundConfig = m_configFile != null ? m_configFile.Root.Element("round") : null;
            RoundMG28 currentRound = new RoundMG28(_game, GetRoundPath() + "scene.object", roundConfig);
            // Set before Create, which sets this flag to true itself on a fresh start but not on a
            // restore.
            currentRound.IsNeedBgMusicNotStart = true;
            // Both handlers are attached before Create, because a restore inside Create replays
            // the last selection and can lead to the finish event.
            currentRound.RoundItemSelected += RoundItemSelected;
            currentRound.FinishAnimationCompleted += CurrentRoundOnFinishAnimationCompleted;
            // Stored before Create so the finish handler below can reach the round through
            // m_currentRound.
            m_currentRound = currentRound;
            currentRound.Create(_roundContentManager, m_response, _soundManager, _startParams);
            _rootScene.AddChild(currentRound.Scene);
        }

        protected override void CurrentRoundOnFinishAnimationCompleted(object sender, System.EventArgs e)
        {
            _currRound = 1;
            // The win flag depends only on the jackpot value; for example, jackpot 0 gives a lost
            // round whatever the row values were.
            m_currentRound.IsWon = m_response.jackpot != 0;
            base.CurrentRoundOnFinishAnimationCompleted(sender, e);
        }

        #endregion CreateRound

        protected override string GetRoundPath()
        {
            // With a bonus path of "bonus", this gives "bonus/round/", and the round scene becomes
            // "bonus/round/scene.object".
            return _bonusPath + "/round/";
        }
    }
}
