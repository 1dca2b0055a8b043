/*
 * Plays a spinning-paytable round. The player marks one item and presses a send button; the
 * paytable then accelerates, rolls and stops on a state chosen from the item's position and the
 * won amount. Clicking an item only marks it and enables the send button. The send button's
 * ButtonOnUp starts the acceleration and hands over to the base handling once that animation is
 * done. StartSelectedAnimation picks the stop state and waits for its enter action, after which
 * the marked item plays its win state and the round either finishes or resets for another pick.
 * m_selectedItem, m_paytableResponse and m_paytableFinished carry the pick and the response across
 * these callbacks.
 */
using System;
using System.Linq;
using ZALVETIA.Machines.Minigame.SmartMiniGameV2;
using ZALVETIA.Machines.Sound;
using Evtero.Components;
using Evtero.Events;
using Evtero.Content;
using Evtero.Fsm;
using Evtero.Scene.V2;
using Evtero.Scene.V2.Widgets;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Evtero.Xml;
using Slots.Common.Machines;
using Evtero.Actions;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Minigame.MiniGame16
{
    public class Round3 : RoundWithNCoiseWithoutUserSelection
    {
        private RoundItem m_selectedItem;
        private bool m_isMinigameFinished;
        private bool m_isCoinsRemoved;
        private BonusLevelResponse m_paytableResponse;
        private bool m_paytableFinished;
        private AbstractAction m_paytableAction;

        public Round3(SlotsGame game, string path, XmlNode config, int n) : base(game, path, config, 2, n, ConfigReaderType.RoundWithNCoiseWithoutUserSelection) { }

        /// <summary>
        /// Each item's button click sets every other item to up and the clicked item to the first
        /// default state, recording it as m_selectedItem.
        /// </summary>
        protected override RoundItem CreateRoundItem(int i)
        {
            var ri = base.CreateRoundItem(i);
            var button = ((SceneObject)m_scene).FindById<Button>(string.Format(m_configReader.ItemPattern, i));
            button.Clicked += () =>
            {
                foreach (var item in m_items)
                {
                    if (item.Equals(ri) == false)
                    {
                        item.SetState("up");
                        continue;
                    }
       
                    item.SetState(m_configReader.DefaultStates.First().StateKey);
                    m_selectedItem = item;
                }

                // UpdateLeftObjects runs on the first click after each send. Later clicks only
                // change the marked item until ButtonOnUp clears the flag.
                if (m_isCoinsRemoved == false)
                {
                    UpdateLeftObjects();
                    m_isCoinsRemoved = true;
                }

                SoundManager.Play("pre_item3_selected", false);

                m_sendToServerButton.SetIsTouchable(true);
                m_sendToServerButton.GetStateMachine().SendEvent(new ParamEvent<string>("up"));
            };

            return ri;
        }

        public override void Create(IContentManager contentManager, BonusLevelResponse response, ISoundManager soundManager, MinigameStartParams startParams)
        {
            base.Create(contentManager, response, soundManager, startParams);
            ResetRound();
        }

        protected override void ButtonOnUp(GameComponent obj, AbstractTouchEvent ev)
        {
            UpdateroundItemsState(false);
            m_isCoinsRemoved = false;
            // The Done handler is attached before the acceleration event is sent, so it is already
            // in place when that state's enter action ends.
            var paytableStateMachine = ((SceneObject) Scene).FindById<SceneObject>(m_configReader.m_paytableContainer).StateMachine;
            m_sendToServerButton.SetIsTouchable(false);
            m_sendToServerButton.GetStateMachine().SendEvent(new ParamEvent<string>("dis"));

            ((AbstractAction) paytableStateMachine.FindStateById<AbstractState>("acceleration").EnterAction).Done += AccelerationActionOnDone;

            paytableStateMachine.SendEvent(new ParamEvent<string>("acceleration"));
            SoundManager.Play("roll3", false);
        }

        private void AccelerationActionOnDone()
        {

            var paytableStateMachine = ((SceneObject)Scene).FindById<SceneObject>(m_configReader.m_paytableContainer).StateMachine;
            paytableStateMachine.SendEvent(new ParamEvent<string>("roll"));

            ((AbstractAction) paytableStateMachine.FindStateById<AbstractState>("acceleration").EnterAction).Done -= AccelerationActionOnDone;

            // The base ButtonOnUp runs only after the acceleration has ended, and it is given null
            // arguments.
            base.ButtonOnUp(null, null);
        }

        private void UpdateroundItemsState(bool isEnabled)
        {
            foreach (var item in m_items)
            {
                item.IsTouchable = isEnabled;
            }
        }

        /// <summary>
        /// Used on creation and after each win that doesn't end the round. It unlocks the items,
        /// puts them in up and disables the send button until an item is clicked.
        /// </summary>
        private void ResetRound()
        {
            UpdateroundItemsState(true);

            foreach (var item in m_items)
            {
                item.SetState("up");
            }

            m_sendToServerButton.GetStateMachine().SendEvent(new ParamEvent<string>("dis"));
        }

        public override void StartSelectedAnimation(int selection, BonusLevelResponse response, bool isMinigameFinished = false)
        {
            if (m_scene == null)
            {
                return;
            }

            var index = m_items.IndexOf(m_selectedItem);
            var arrayMask = 0;

            // arrayMask ends up as the index of the paytable state whose value equals
            // response.levelAmount. With no match, the loop leaves it at the last index.
            for (var i = 0; i < m_configReader.PaytableStates.Count; i++)
            {
                arrayMask = i;
                if (m_configReader.PaytableStates[i].StateValue != (int)response.levelAmount) continue;

                break;
            }

            // The stop state index is the selected index minus arrayMask, wrapped into range.
            // Example with 6 states and a match at 4: item 1 gives 1+6-4 = 3, and item 5 gives 5-4
            // = 1.
            if (arrayMask > index)
            {
                index += m_configReader.PaytableStates.Count;
            }

            var paytableState = m_configReader.PaytableStates[index - arrayMask];

            var paytableStateMachine = ((SceneObject) Scene).FindById<SceneObject>(m_configReader.m_paytableContainer).StateMachine;

            // Detaches a handler still pending from an earlier stop, so only the newest one fires.
            if (m_paytableAction != null)
            {
                m_paytableAction.Done -= PaytableActionOnDone;
            }

            // The response and the finished flag are held here until the stop animation ends.
            m_paytableResponse = response;
            m_paytableFinished = isMinigameFinished;
            m_paytableAction = (AbstractAction) paytableStateMachine.FindStateById<AbstractState>(paytableState.StateKey).EnterAction;
            m_paytableAction.Done += PaytableActionOnDone;

            paytableStateMachine.SendEvent(new ParamEvent<string>(paytableState.StateKey));
        }

        private void PaytableActionOnDone()
        {
            m_paytableAction.Done -= PaytableActionOnDone;
            m_paytableAction = null;

            // Without a marked item, nothing more happens after the paytable stops.
            if (m_selectedItem == null)
            {
                return;
            }

            m_selectedItem.OnStateEntered += SelectedItemOnOnStateEntered;
            m_isMinigameFinished = m_paytableFinished;
            ((Round)this).UpdateTotalWin(m_paytableResponse);

            if (m_selectedItem == null)
            {
                return;
            }

            // The roll sound is stopped and the win sound played as the item enters its win state,
            // whose entry then calls SelectedItemOnOnStateEntered.
            SoundManager.Stop("roll3");
            SoundManager.Play("coins_win", false);
            m_selectedItem.SetState(m_configReader.WinStates.First().StateKey);
        }

        private void SelectedItemOnOnStateEntered(object sender, EventArgs eventArgs)
        {
            m_selectedItem.OnStateEntered -= SelectedItemOnOnStateEntered;
            m_selectedItem.SetState(m_configReader.WinStates.First().StateKey);

            // leftCount comes from the base class, and reaching zero also ends the round.
            if (m_isMinigameFinished || leftCount == 0)
            {
                OnFinishAnimationCompleted();
                return;
            }

            ResetRound();
        }
    }
}
