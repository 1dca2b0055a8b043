/*
 * Sets up a one-round minigame plugin. Create first runs the base setup, then builds round one
 * from its scene file and the "round1" config element, subscribes to the round's selection and
 * finish events, and adds its scene to the root scene. When the finish animation ends, the round
 * counts as won only if the response holds exactly 25 icons. Start picks a looping background
 * sound from the response state.
 */
using System;
using Evtero.Content;
using Evtero.Scene.V2;
using Slots.Common;
using Slots.Common.Screen;
using Slots.Common.Machines;
using Slots.Common.Plugin;
using ZALVETIA.Machines.Minigame.SmartMiniGameV2;

namespace ZALVETIA.Machines.Minigame.MiniGame20.MiniGame
{
    public class MiniGame20 : SmartMiniGamePluginV2
    {
        public MiniGame20(IGameService gameService, MinigameStartParams startParams, IDispatcher dispatcher, SlotsGame game, IContentManager commonContentManager)
            : base(1, 20, gameService, startParams, dispatcher, game, commonContentManager)
        {
        }
        public override void Create()
        {
            base.Create();
            CreateRound();
        }

        private void CreateRound()
        {
            _currRound = 1;
            Evtero.Xml.XmlNode roundConfigFile = null;
            // With no config file, the round is created with a null config node.
            if (m_configFile != null)
                roundConfigFile = m_configFile.Root.Element("round" + _currRound);
            m_currentRound = new RoundMG20(_game, GetRoundPath() + "scene.object", roundConfigFile);
            m_currentRound.Create(_roundContentManager, m_response, _soundManager, _startParams);
            m_currentRound.RoundItemSelected += RoundItemSelected;
            m_currentRound.FinishAnimationCompleted += new System.EventHandler(CurrentRoundOnFinishAnimationCompleted);
            _rootScene.AddChild(m_currentRound.Scene as SceneObject);
        }

        protected override void CurrentRoundOnFinishAnimationCompleted(object sender, EventArgs eventArgs)
        {
            // Null icons count as not won. IsWon is set before the base handler runs.
            m_currentRound.IsWon = m_response.icons != null && m_response.icons.Count == 25;
            base.CurrentRoundOnFinishAnimationCompleted(sender, eventArgs);
        }

        /// <summary>
        /// Both arguments are ignored, so every round and outcome uses the same win folder.
        /// </summary>
        protected override string GetFinishPath(int forRound, bool isWinning)
        {
            return _bonusPath + "/win/";
        }


        public override void Start()
        {
            // The flag defaults to false when absent, and it is checked before the choices. A null
            // choice list plays "welcome", and any other choice list plays "bg1".
            if (m_response.GetAdditionalValue<bool>("USER_CHOISE_IN_NEW_LEWEL", false))
                _soundManager.Play("bg2", true, false);
            else if (m_response.userChoices == null)
                _soundManager.Play("welcome", true, false);
            else
                _soundManager.Play("bg1", true, false);
        }
    }
}
