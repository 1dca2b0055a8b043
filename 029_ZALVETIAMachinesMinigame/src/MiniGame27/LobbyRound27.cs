/*
 * Intro round of the minigame. Creation starts the "stelki" animation when that object exists.
 * Restore replays the first stored choice, using the values from RESTORE_ICONS as the icons. Every
 * selection plays a welcome sound unless the game is being restored, runs the base animation and
 * hides all "strelka" arrows.
 */
using System.Linq;
using ZALVETIA.Machines.Minigame.SmartMiniGameV2;
using ZALVETIA.Machines.Sound;
using ContentSystem;
using Evtero;
using Evtero.Events;
using Evtero.Scene;
using Evtero.Scene.V2;
using Evtero.Content;
using Evtero.Xml;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;

namespace ZALVETIA.Machines.Minigame.MiniGame27
{
    public class LobbyRound27 : LobbyRound
    {
        public LobbyRound27(SlotsGame game, string path, XmlNode config, int roundId = 1)
            : base(game, path, config, roundId)
        {
        }

        public override void Create(IContentManager contentManager, BonusLevelResponse response, ISoundManager soundManager, MinigameStartParams startParams)
        {
            base.Create(contentManager, response, soundManager,startParams);

            var stelki = m_scene.FindById<SceneObject>("stelki");
            if (stelki != null)
                stelki.StateMachine.SendEvent(new ParamEvent<string>("startAnimState"));
        }

        /// <summary>
        /// Disables touch and replays the first user choice. Before the replay, the response's
        /// icons are overwritten with RESTORE_ICONS converted to long, so the base animation sees
        /// the stored values.
        /// </summary>
        public override void Restore(BonusLevelResponse mBonusStartGameMessage)
        {
            SetRoundTouchable(false);
            var selection = mBonusStartGameMessage.userChoices[0];
            var values = mBonusStartGameMessage.GetAdditionalValueList<int>("RESTORE_ICONS").Select(x => (long) x).ToList();

            mBonusStartGameMessage.icons = values;
            SoundManager.Play("intro_item_click2");
            
            StartSelectedAnimation(selection, mBonusStartGameMessage);
        }

        public override void StartSelectedAnimation(int selection, BonusLevelResponse response, bool isMinigameFinished = false)
        {
            // The sound plays when there are no additional values, or when IS_BONUS_GAME_RESTORED
            // is false or absent.
            if (response.additionalValues == null || !(response.GetAdditionalValue("IS_BONUS_GAME_RESTORED", false)))
            {
                SoundManager.Play("welcome_screen_rod");
            }

            base.StartSelectedAnimation(selection, response, isMinigameFinished);
            StartChooseArrow();
        }

        protected override void OnRoundItemSelected(int selection = -1)
        {
            base.OnRoundItemSelected(selection);
        }


        /// <summary>
        /// Sends "hide" to every object with id "strelka".
        /// </summary>
        void StartChooseArrow()
        {
            var strelki = m_scene.FindAllById<SceneObject>("strelka");
            foreach (var strelka in strelki)
            {
                strelka.StateMachine.SendEvent(new ParamEvent<string>("hide"));
            }
        }
    }
}
