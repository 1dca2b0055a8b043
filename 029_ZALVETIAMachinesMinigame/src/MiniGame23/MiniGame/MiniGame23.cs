/*
 * Runs minigame 23 as a single round. After the shared plugin setup it builds one RoundMG23 from
 * the "round" node of the config, or with no node when no config file exists, and from the round
 * scene under the bonus path. It subscribes to the round's selection and finish events and
 * attaches the round scene to the main scene. A restored session replays its saved picks through
 * Restore, while a fresh one only seeds the safe values. The round counter is set to 1 when the
 * round is built and again when its finish animation completes.
 */
using System;
using System.IO;
using Evtero;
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
using Slots.Common;
using Slots.Common.Screen;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Slots.Common.Plugin;
using ZALVETIA.Machines.Minigame;
using ZALVETIA.Machines.Minigame.SmartMiniGameV2;
using ZALVETIA.Machines.Sound;
using Evtero.Actions.Interval;
using ZALVETIA.Machines.Shared;
using Evtero.Actions;

namespace ZALVETIA.Machines.Minigame.MiniGame23.MiniGame
{
    public class MiniGame23 : SmartMiniGamePluginV2
    {
        public MiniGame23(IGameService gameService, MinigameStartParams startParams, IDispatcher dispatcher, SlotsGame game, IContentManager commonContentManager) : base(1, 23, gameService, startParams, dispatcher, game, commonContentManager)
        {

        }
        public override void Create()
        {
            // CreateRound reads inherited state such as m_response, _roundContentManager and
            // _mainScene, so it runs after base.Create.
            base.Create();
            CreateRound();
        }

        private void CreateRound()
        {
            XmlNode m_configRoundNode = null;
            if (m_configFile != null)
            {
                m_configRoundNode = m_configFile.Root.Element("round");
            }

            _currRound = 1;
            RoundMG23 currentRound = new RoundMG23(_game, GetRoundPath() + "scene.object", m_configRoundNode, _currRound);
            currentRound.Create(_roundContentManager, m_response, _soundManager, _startParams);
            currentRound.RoundItemSelected += RoundItemSelected;
            currentRound.FinishAnimationCompleted += CurrentRoundOnFinishAnimationCompleted;

            _mainScene.AddChild(currentRound.Scene as SceneObject);

            // Restore calls SetValues itself, so only one of these branches seeds the safe values;
            // running both would append a second set to the round's value list.
            if (m_isMinigameRestored)
            {
                currentRound.Restore(m_response);
            }
            else
            {
                currentRound.SetValues(m_response.values);
            }

            m_currentRound = currentRound;
        }

        protected override string GetRoundPath()
        {
            return _bonusPath + "/round/";
        }

        protected override void CurrentRoundOnFinishAnimationCompleted(object sender, EventArgs e)
        {
            _currRound = 1;
            base.CurrentRoundOnFinishAnimationCompleted(sender, e);
        }
    }
}
