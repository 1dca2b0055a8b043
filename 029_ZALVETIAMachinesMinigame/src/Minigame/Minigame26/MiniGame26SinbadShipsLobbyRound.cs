/*
 * Adjusts a lobby round's behaviour on top of LobbyRound. The intro popup shows only when a flag
 * asks for it. A nonzero amount in the bonus response is displayed as the win and moves the
 * instructions to their second state. Each selection animation plays a win sound numbered by
 * round. Touch input is enabled only after the transition state has finished entering.
 */
using MinigameEngine.Infrastructure.Interface;
using Evtero.Events;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Evtero.Components;
using Evtero.Content;
using Evtero.Scene.V2;
using ZALVETIA.Machines.Minigame.SmartMiniGameV2;
using MiniGameScene = Evtero.Scene.V2.SceneObject;
using ReelsEngine.V2ToV3Migration;
using Evtero.Actions;
using Evtero.Fsm;
using Evtero.Ext.Utils;
using ZALVETIA.Machines.Sound;

namespace ZALVETIA.Machines.Minigame.Minigame.Minigame26
{
    public class MiniGame26SinbadShipsLobbyRound : LobbyRound
    {
        public MiniGame26SinbadShipsLobbyRound(SlotsGame game, string path, Evtero.Xml.XmlNode config, int roundId = 1) : base(game, path, config, roundId)
        {
        }

        protected override void ShowIntroScene(MinigameStartParams startParams, BonusLevelResponse response)
        {
            // The base implementation is not called; the popup intro is the only intro this round
            // shows, and only when m_isNeedShowIntroScene is set.
            if (m_isNeedShowIntroScene)
            {
                base.PopupRound.ShowIntroScene();
            }
        }

        public override void CreateLobby(IContentManager contentManager, BonusLevelResponse response, ISoundManager soundManager,
         MinigameStartParams startParams, bool isNeedShowIntroScene = false, bool isNeedInitExecuter = false)
        {
            base.CreateLobby(contentManager, response, soundManager, startParams, isNeedShowIntroScene, isNeedInitExecuter);

            // A zero amount leaves the win text and instructions as the base lobby set them.
            if (response.amount != 0)
            {
                m_winText.TextRenderer.Text = StringFormater.StringSeparatedByCommaFromNumber(response.amount);
                Shared.Utils.FixTextScale(m_winText);
                Scene.FindById<MiniGameScene>("instructions").StateMachine.SendEvent(new ParamEvent<string>("instr_2"));
            }
        }

        public override void StartSelectedAnimation(int selection, BonusLevelResponse response, bool isMinigameFinished = false)
        {
            base.StartSelectedAnimation(selection, response, isMinigameFinished);
            // The sound name carries the round number, so round 1 plays "item_win1"; nothing plays
            // when SoundManager is null.
            SoundManager?.Play("item_win" + RoundId);
        }

        public override void StartRoundAnimation()
        {
            var stateStart = Scene.GetStateMachine().FindStateById<AbstractState>("transitionToRound");

            // The one-shot handler is attached before the event below is sent, so the Done signal
            // of the entered state cannot be missed. Touch stays off until that state finishes.
            EventUtils.SubscribeFireOnceEvent(a => stateStart.EnterAction.Done += a, a => stateStart.EnterAction.Done -= a, () =>
            {
                Scene.GetStateMachine().SendEvent(new ParamEvent<string>("roundState"));
                SetRoundTouchable(true);
            });

            Scene.GetStateMachine().SendEvent(new ParamEvent<string>(stateStart.Id));
        }
    }
}
