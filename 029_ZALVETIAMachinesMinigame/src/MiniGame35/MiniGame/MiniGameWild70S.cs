/*
 * Runs a minigame with a single pick round. Create does the base setup, then builds one
 * Wild70sRound from the round folder's scene.object and the "round" config node, and wires its
 * selection and finish events to the base handlers. The round then either restores earlier choices
 * or shows its intro popup, and its scene is added to the main scene. Start does nothing,
 * CreateLoadingScreen uses a LoadingScreenV2, and ProcessResponse hands the base the server's
 * selection in place of the local one.
 */
using ContentSystem;
using ZALVETIA.Machines.Minigame.SmartMiniGameV2;
using ZALVETIA.Machines.Shared;
using Evtero.Content;
using Evtero.Xml;
using Slots.Common;
using Slots.Common.Screen;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Slots.Common.Plugin;



namespace ZALVETIA.Machines.Minigame.MiniGame35.MiniGame
{
    public class MiniGameWild70s : SmartMiniGamePluginV2
    {
        public MiniGameWild70s(IGameService gameService, MinigameStartParams startParams, IDispatcher dispatcher, SlotsGame game, IContentManager commonContentManager) : base(1, 35, gameService, startParams, dispatcher, game, commonContentManager)
        {
        }

        public override void Create()
        {
            base.Create();
            CreateRound(_bonusStartGameMessage);
        }

        public override void Start()
        {
        }
        
        
        public override void CreateLoadingScreen()
        {
            var contentProvider = Shared.Utils.GetContentProvider(_game, this.GetPackageName());
            _loadingScreen = new LoadingScreenV2(_game, contentProvider);
        }

        private void CreateRound(BonusLevelResponse response)
        {
            Evtero.Xml.XmlNode node = null;

            // A missing config file or root leaves node null, and the round is built with no
            // config.
            if( m_configFile != null && m_configFile.Root != null)
                node = m_configFile.Root.Element("round");

            // Only one round exists, so the counter is fixed at 1 before the round is built.
            _currRound = 1;
            m_currentRound = new Wild70sRound(_game, GetRoundPath() + "scene.object", node);
            m_currentRound.Create(_roundContentManager, response, _soundManager, _startParams);
            m_currentRound.RoundItemSelected += RoundItemSelected;
            m_currentRound.FinishAnimationCompleted += CurrentRoundOnFinishAnimationCompleted;

            // Choices are restored only when the response carries the RESTORE_CHOISES key; a null
            // additionalValues or a missing key counts as a fresh start and plays the intro.
            if (response.additionalValues != null && response.additionalValues.ContainsKey("RESTORE_CHOISES"))
            {
                m_currentRound.Restore(response);
            }
            else
            {
                m_currentRound.PopupRound.ShowIntroScene();
            }
            // The "as" cast gives null when the round's scene is not an
            // Evtero.Scene.V2.SceneObject.
            _mainScene.AddChild(m_currentRound.Scene as Evtero.Scene.V2.SceneObject);
        }

        protected override void ProcessResponse(BonusLevelResponse response, int localSelection)
        {
            // localSelection is ignored: a local pick of 2 with a server userSelection of 0 is
            // processed as 0.
            base.ProcessResponse(response, response.userSelection);
        }

        protected override string GetRoundPath()
        {
            // For example, a _bonusPath of "bonus" gives "bonus/round/", so the round loads
            // "bonus/round/scene.object".
            return _bonusPath + "/round/";
        }
    }
}
