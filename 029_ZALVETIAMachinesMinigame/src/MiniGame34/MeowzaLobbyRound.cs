/*
 * Drives a lobby round whose reveal timing comes from the state machine of the scene object
 * "fakeAnim", which Create looks up, so Create must run before either animation method. A
 * selection sends that machine to "win" and shows the picked item's value. When the "win" state's
 * enter action is done, the finish step runs: it sends the machine to "lose", reveals every item's
 * value and marks the unpicked items. When the "lose" enter action is done,
 * OnFinishAnimationCompleted is called.
 */
using System.Globalization;
using Evtero;
using Evtero.Actions;
using Evtero.Content;
using Evtero.Scene.V2;
using ZALVETIA.Machines.Sound;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Evtero.Xml;
using Evtero.Ext.Utils;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Minigame.MiniGame34
{
    internal class MeowzaLobbyRound : SmartMiniGameV2.LobbyRound
    {
        private SceneObject fakeAnim;

        public MeowzaLobbyRound(SlotsGame game, string path, XmlNode config, int roundId = 1)
            : base(game, path, config, roundId)
        {
        }

        public override void Create(IContentManager contentManager, BonusLevelResponse response, ISoundManager soundManager, MinigameStartParams startParams)
        {
            base.Create(contentManager, response, soundManager, startParams);
            fakeAnim = Scene.FindById<SceneObject>("fakeAnim");
        }

        public override void StartSelectedAnimation(int selection, BonusLevelResponse response, bool isMinigameFinished = false)
        {
            // The handler is attached before the event is sent, so the Done of the "win" enter
            // action is caught even if it fires right away. The detach callback is passed along so
            // the helper can remove the handler again.
            var state = (fakeAnim.StateMachine as Evtero.Fsm.AbstractState).FindStateById("win");
            EventUtils.SubscribeFireOnceEvent(a => { state.EnterAction.Done += a; }
                                              , a => { state.EnterAction.Done -= a; }
                                              , () => { StartFinishAntimation(selection, response); });

            fakeAnim.StateMachine.SendEvent(new Evtero.Events.ParamEvent<string>(state.Id));

            // Only the picked item gets its value here; the other items stay hidden until
            // StartFinishAntimation runs.
            m_items[selection].NumberText = response.icons[selection];

            m_items[selection].SetState(m_configReader.DataLobbyRounds.WinSelectState);

        }

        public override void StartFinishAntimation(int selection, BonusLevelResponse response)
        {
            // Same subscribe-then-send order as the "win" step, so the round is only finished
            // after the "lose" enter action reports Done.
            var state = (fakeAnim.StateMachine as Evtero.Fsm.AbstractState).FindStateById("lose");
            EventUtils.SubscribeFireOnceEvent(a => { state.EnterAction.Done += a; }
                                  , a => { state.EnterAction.Done -= a; }
                                  , OnFinishAnimationCompleted);

            fakeAnim.StateMachine.SendEvent(new Evtero.Events.ParamEvent<string>(state.Id));

            // Indexes response.icons with every item index, so icons needs at least m_items.Count
            // entries.
            for (int lobbyNumber = 0; lobbyNumber < m_items.Count; ++lobbyNumber)
            {
                m_items[lobbyNumber].Text = response.icons[lobbyNumber].ToString(CultureInfo.InvariantCulture);
                // The picked item already got WinSelectState in StartSelectedAnimation, so only
                // the others are switched to WinNotSelectState.
                if (lobbyNumber != selection)
                {

                    m_items[lobbyNumber].SetState(m_configReader.DataLobbyRounds.WinNotSelectState);
                }
            }
        }

    }
}
