/*
 * Sets up the single round of minigame 31. Create does the base setup and then StartRound, which
 * builds a BeautifulBanditsRound from the "round1" config element plus a main scene and a coins
 * scene at fixed paths. It subscribes to the round's selection and finish events, restores earlier
 * progress when the start params are flagged as restored, and attaches the round scene to the root
 * scene. Finish handling is inherited, behind a guard for a disposed plugin or a missing round.
 */
using ZALVETIA.Machines;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Minigame.SmartMiniGameV2;
using ContentSystem;
using Slots.Common;
using Slots.Common.Screen;
using Slots.Common.API.Model.Machine;
using Slots.Common.Plugin;
using Slots.Common.Machines;
using Evtero.Content;
using Evtero.Components;
using Evtero.Scene.V2;
using Evtero.Xml;
using Evtero.Utils;
using EventArgs = System.EventArgs;
using ZALVETIA.Machines.Sound;

namespace ZALVETIA.Machines.Minigame.MiniGame31
{
    public class MiniGame31 : SmartMiniGamePluginV2
	{
        public MiniGame31(IGameService gameService, MinigameStartParams startParams, IDispatcher dispatcher, SlotsGame game, IContentManager commonContentManager)
			: base(1, 31, gameService, startParams, dispatcher, game, commonContentManager)
        {
        }

        public override void CreateLoadingScreen()
        {
            IContentProvider assetPackage = _game.GetContentProvider(this.GetPackageName());
            _loadingScreen = new LoadingScreenV2(_game, assetPackage);
        }

        protected override string GetRoundPath()
        {
            // StartRound uses literal "bonus/round1/..." paths rather than this method, so
            // changing one does not change the other.
            return _bonusPath + "/round1/";
        }

        public override void Create()
        {
            base.Create();
            StartRound(_bonusStartGameMessage);
        }

        void StartRound(BonusLevelResponse response)
        {
            XmlNode element = null;
            if (m_configFile != null && m_configFile.Root != null)
            {
                // A missing config file or root leaves the element null, and it is passed to the
                // round unchanged.
                element = m_configFile.Root.Element("round1");
            }
            m_currentRound = new BeautifulBanditsRound(
                _game,
                "bonus/round1/scene.object",
                element,
                "bonus/round1/coinsScene.object"
            );
            m_currentRound.Create(
                _roundContentManager,
                response,
                _soundManager,
                _startParams
            );

            m_currentRound.RoundItemSelected += RoundItemSelected;
            m_currentRound.FinishAnimationCompleted += CurrentRoundOnFinishAnimationCompleted;
            // Restore depends only on the IsRestored flag, with no check that the message carries
            // icons. No intro popup is triggered in this method.
            if (_startParams.IsRestored)
            {
                m_currentRound.Restore(_bonusStartGameMessage);
            }

            _rootScene.AddChild( m_currentRound.Scene as SceneObject );
        }

        protected override void CurrentRoundOnFinishAnimationCompleted(object sender, EventArgs e)
        {
            // A finish event that arrives after disposal, or when no round exists, is ignored
            // instead of reaching the base handler.
            if (IsDisposed || m_currentRound == null) return;

            base.CurrentRoundOnFinishAnimationCompleted( sender, e );
        }
    }
}
