/*
 * Round of minigame 24 built on LobbyRound. It adds the intro popup for round 1, the switch from
 * intro music to round 1 music, and the loading of the shared scenario executor.
 */
using Evtero;
using Evtero.Content;
using Evtero.Scene.V2;
using Evtero.Scene.V2.Builders;
using Evtero.Xml;
using System;
using System.IO;
using Slots.Common;
using Slots.Common.API;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Ext.Utils;
using Evtero.Fsm;
using Evtero.V1;
using ZALVETIA.Machines.Minigame.SmartMiniGameV2;
using Evtero.Events;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Minigame.MiniGame24.MiniGame
{
    public class RoundMG24 : LobbyRound
    {
        private bool m_noFirstTimeShowIntoPopup;

        public RoundMG24(SlotsGame game, string path, XmlNode config, int roundId = 1) : base(game, path, config, roundId)
        {
        }

        protected override void ShowIntroScene(MinigameStartParams startParams, BonusLevelResponse response)
        {
            if (IsDestroyed)
                return;

            //Если первый раунд и игра начинается первый раз для клиента, то показываем страницу с правилами
            if (RoundId == 1 && response.savedDataByLevels == null)
            {
                // A non-zero amount switches the start popup to its replay look by sending
                // showAlpha_replay after the base intro is shown.
                if (response.amount != 0.0)
                    m_noFirstTimeShowIntoPopup = true;
                base.ShowIntroScene(startParams, response);

                if(m_noFirstTimeShowIntoPopup)
                    PopupRound.StartScene.GetStateMachine().SendEvent(new ParamEvent<string>("showAlpha_replay"));
                SoundManager.Play("start_bonus_song", true);
            }
        }

        protected override void AfterCloseStartPopup(object sender, EventArgs eventArgs)
        {
            if (SoundManager != null)
            {
                SoundManager.Stop("start_bonus_song");
                // Music always switches to bg_music1, because the popup appears only in round 1.
                SoundManager.Play("bg_music" + 1, true);
            }
        }

        protected override void InitExecutor()
        {
            //Только первый созданный раунд курируется у опорного сцененария и загружает его при необходимости
            if (m_isNeedInitExecuter)
            {
                // When the file is missing the stream is null, and m_executorStates stays unset.
                Stream stream = m_contentManager.OpenStream("bonus/round1/configStates.xml");
                if (stream != null)
                    m_executorStates = new StateMachineExecute(stream);
            }
        }
    }
}
