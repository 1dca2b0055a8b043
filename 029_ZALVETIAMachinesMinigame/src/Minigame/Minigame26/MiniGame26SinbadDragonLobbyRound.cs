/*
 * Runs the dragon lobby round. On top of the base lobby behaviour, it drives a dragon object that
 * loops its anim state until a non-final selection, then plays its son state and completes the
 * round. StartRoundAnimation plays the transition into the round, then starts the dragon and
 * enables touch. StartSelectedAnimation records whether the minigame finished. If it did,
 * FinishAnimationExecution completes the round when the executor ends; otherwise completion waits
 * for the dragon's sleep.
 */
using Evtero;
using Evtero.Actions;
using Evtero.Events;
using Evtero.Fsm;
using Evtero.Scene.V2;
using Evtero.Scene.V2.Builders.V2;
using Evtero.Xml;
using ZALVETIA.Machines.Minigame.SmartMiniGameV2;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Sound;
using Evtero.Content;
using Evtero.Ext.Utils;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Minigame.Minigame.Minigame26
{
    public class MiniGame26SinbadDragonLobbyRound : LobbyRound
    {
        /// <summary>
        /// 0 before any selection, 1 after a selection that keeps the game going, and -1 once the
        /// minigame is finished; only 1 breaks the dragon loop.
        /// </summary>
        private int m_isWinDragon;
        private SceneObject m_dragon;
        private AbstractState m_stateDragon;
        /// <summary>
        /// Tracks whether DragonAnimationDone is still attached, so Dispose detaches it only when
        /// needed.
        /// </summary>
        private bool m_isSubsribeDragon;

        public MiniGame26SinbadDragonLobbyRound(Slots.Common.SlotsGame game, string path, XmlNode config, int roundId = 1) : base(game, path, config, roundId)
        {
        }

        protected override void ShowIntroScene(Slots.Common.Machines.MinigameStartParams startParams, Slots.Common.API.Model.Machine.BonusLevelResponse response)
        {
        }

        public override void CreateLobby(IContentManager contentManager, Slots.Common.API.Model.Machine.BonusLevelResponse response, ISoundManager soundManager, Slots.Common.Machines.MinigameStartParams startParams,
        bool isNeedShowIntroScene = false, bool isNeedInitExecuter = false)
        {
            base.CreateLobby(contentManager, response, soundManager, startParams, isNeedShowIntroScene, isNeedInitExecuter);
            m_winText.TextRenderer.Text = StringFormater.StringSeparatedByCommaFromNumber(response.amount);
            Utils.FixTextScale(m_winText);
            m_dragon = Scene.FindById<SceneObject>("dragon");
            m_stateDragon = m_dragon.StateMachine.FindStateById<AbstractState>("anim");
            // A restore without saved values skips the transition and jumps straight into
            // roundState with the dragon running.
            if (startParams.IsRestored && response.values == null)
            {
                Scene.GetStateMachine().SendEvent(new ParamEvent<string>("roundState"));
                StartDragonAnimation();
            }
        }

        public override void StartSelectedAnimation(int selection, Slots.Common.API.Model.Machine.BonusLevelResponse response, bool isMinigameFinished = false)
        {
            // Set first, so the running dragon loop and FinishAnimationExecution see the outcome
            // of this selection.
            m_isWinDragon = isMinigameFinished ? -1 : 1;

            base.StartSelectedAnimation(selection, response, isMinigameFinished);
            // A zero in icons at the selected index plays the lose sound and any other value the
            // win sound, both suffixed with the round id.
            SoundManager?.Play(response.icons[selection] == 0
            ? "item_lose" + RoundId
            : "item_win" + RoundId, false,false);
        }

        private void StartDragonSleep()
        {
            AbstractState stateSon = m_dragon.StateMachine.FindStateById<AbstractState>("son");
            // The end of the sleep state completes the round, once.
            EventUtils.SubscribeFireOnceEvent(
            a => stateSon.EnterAction.Done += a,
            a => stateSon.EnterAction.Done -= a,
            OnFinishAnimationCompleted);
            m_dragon.StateMachine.SendEvent(new ParamEvent<string>(stateSon.Id));
        }

        public override void StartRoundAnimation()
        {
            AbstractState stateStart = Scene.GetStateMachine().FindStateById<AbstractState>("transitionToRound");
            // Touch is enabled only after the transition's enter action ends, together with the
            // switch to roundState and the dragon start.
            EventUtils.SubscribeFireOnceEvent(
            a => stateStart.EnterAction.Done += a,
            a => stateStart.EnterAction.Done -= a, () =>
            {
                Scene.GetStateMachine().SendEvent(new ParamEvent<string>("roundState"));
                StartDragonAnimation();
                SetRoundTouchable(true);
            });

            Scene.GetStateMachine().SendEvent(new ParamEvent<string>(stateStart.Id));
        }

        private void StartDragonAnimation()
        {
            m_stateDragon.EnterAction.Done += DragonAnimationDone;
            m_isSubsribeDragon = true;
            m_dragon.StateMachine.SendEvent(new ParamEvent<string>(m_stateDragon.Id));
        }

        private void DragonAnimationDone()
        {
            // After a non-final selection the loop stops and the dragon sleeps; otherwise the
            // dragon is reset to static and its anim state re-entered, repeating until such a
            // selection.
            if (m_isWinDragon == 1)
            {
                m_stateDragon.EnterAction.Done -= DragonAnimationDone;
                m_isSubsribeDragon = false;
                StartDragonSleep();
            }
            else
            {
                m_dragon.StateMachine.SendEvent(new ParamEvent<string>("static"));
                m_dragon.StateMachine.SendEvent(new ParamEvent<string>(m_stateDragon.Id));
            }
        }

        protected override void FinishAnimationExecution(object sender, ExecuteArgs executeArgs)
        {
            m_executorStates.OnExecuteEnded -= FinishAnimationExecution;
            // Only the final selection completes the round here; a non-final one completes through
            // StartDragonSleep instead.
            if (m_isWinDragon == -1)
            {
                OnFinishAnimationCompleted();
            }
        }

        public override void Dispose()
        {
            if (m_isSubsribeDragon)
            {
                m_stateDragon.EnterAction.Done -= DragonAnimationDone;
            }
            base.Dispose();
        }
    }
}
