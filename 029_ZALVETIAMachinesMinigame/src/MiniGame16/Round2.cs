/*
 * Plays a pick-a-box round over several picks. The response's prize values are listed on a
 * paytable from highest to lowest, each pick reveals every box's value, and a coin stack shows how
 * many picks are left. After a response, StartSelectedAnimation puts the picked box into its win
 * state and the others into lose states. A chain of OnStateEntered handlers then runs: the
 * lowest-prize box triggers the win reveal, the win reveal triggers the paytable highlight and the
 * losing boxes, and the first losing box either resets the round or finishes it. Each handler
 * unsubscribes itself before acting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Minigame.SmartMiniGameV2;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Sound;
using Evtero.Scene.V2;
using Evtero.Utils;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Evtero.Scene.V2.Widgets;
using Evtero.Tools;
using Evtero.Xml;
using Slots.Common.Machines;
using Evtero.Content;
using Evtero.Actions;
using Evtero.Events;
using Evtero.Fsm;
using Evtero.Components;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Minigame.MiniGame16
{
    public class Round2 : Round
    {
        /// <summary>
        /// Picks still to play. It is decremented once per response and tested in BackToStart to
        /// choose between another pick and finishing.
        /// </summary>
        private int m_selectionsLeft; 
        private readonly List<BitmapTextSceneObject> m_txtPositions = new List<BitmapTextSceneObject>();
        private SceneObject m_coins;
        private SceneObject m_shine;
        private SceneObject m_sceneObjectPaytable;
        /// <summary>
        /// Lowest prize among response.values. The box holding it drives the reveal chain.
        /// </summary>
        private int m_minValue;
        private int m_lastSelection;
        private int m_totalWin;
        /// <summary>
        /// Last character of the picked box's win state key. It is used both for the box's '#'
        /// label and for the paytable's win_ state.
        /// </summary>
        private string m_position;
        /// <summary>
        /// Value of the picked box. It is written into the box's win_result text once the reveal
        /// reaches it.
        /// </summary>
        private object m_win;

        public Round2(SlotsGame game, string path, XmlNode config) : base(game, path, config, 1, ConfigReaderType.Default) { }

        public override void Create(IContentManager contentManager, BonusLevelResponse response, ISoundManager soundManager, MinigameStartParams startParams)
        {
            base.Create(contentManager, response, soundManager, startParams);
            // Sorting ascending gives the minimum, and reversing then lists prizes from highest to
            // lowest. Example: values {50, 200, 100} sort to {50, 100, 200}, so m_minValue is 50,
            // and after Reverse res_1 shows 200, res_2 shows 100 and res_3 shows 50. An empty
            // values list makes paymentList[0] throw.
            var paymentList = response.values.ToList();
            paymentList.Sort();

            m_minValue = paymentList[0];

            paymentList.Reverse();
            // Restored games read the remaining pick count from bonusRound. Otherwise it comes
            // from the icon under the server's userSelection.
            m_selectionsLeft = response.GetAdditionalValue("IS_BONUS_GAME_RESTORED", false) ? response.bonusRound : (int)response.icons[response.userSelection];
            m_coins = Scene.FindById<SceneObject>("coins_all");
            // The coins stay hidden until the state for selectionsLeft+1 has finished its enter
            // action. With 3 picks left that state is coins_4, and each pick then shows coins_
            // with the count taken before it is decremented.
            m_coins.Visible = false;

            var coin = m_coins.StateMachine.FindStateById<AbstractState>("coins_" + (m_selectionsLeft + 1));
            ((AbstractAction) coin.EnterAction).Done += () => m_coins.Visible = true;
            m_coins.StateMachine.SendEvent(new ParamEvent<string>("coins_" + (m_selectionsLeft + 1)));

            m_sceneObjectPaytable = ((SceneObject) m_scene).FindById<SceneObject>(m_configReader.PrizePattern);
            m_shine = ((SceneObject) m_scene).FindById<SceneObject>("shine_ways");

            m_winText = Scene.FindById<BitmapTextSceneObject>(m_configReader.WinPattern);
            m_winText.TextRenderer.Text = response.amount + "";
            Utils.FixTextScale(m_winText);

            var payment = ((SceneObject) m_scene).FindById<SceneObject>("payment");
            for (var i = 0; i < response.values.Count; i++)
            {
                payment.FindById<BitmapTextSceneObject>("res_" + (i + 1)).TextRenderer.Text = paymentList[i] + "";

                // WinStates[i] and LoseStates[i] are tagged with the i-th highest prize so
                // StartSelectedAnimation can find a state by value. m_items, WinStates and
                // LoseStates must have at least as many entries as response.values.
                m_configReader.WinStates[i].StateValue = paymentList[i];
                m_configReader.LoseStates[i].StateValue = paymentList[i];

                m_txtPositions.Add(((SceneObject)m_items[i].Container).FindById<BitmapTextSceneObject>("place_result"));
            }
        }

        public override void Restore(BonusLevelResponse mBonusStartGameMessage)
        {

        }
 
        public override void StartSelectedAnimation(int selection, BonusLevelResponse response, bool isMinigameFinished = false)
        {
            m_totalWin = (int)response.amount;
            m_lastSelection = selection;

            for (var i = 0; i < response.values.Count; i++)
            {
                // Every box whose value equals the minimum gets the LastObjectRunning hook, so the
                // reveal continues once that box enters its next state.
                if (response.values[i] == m_minValue)
                {
                    m_items[i].OnStateEntered += LastObjectRunning;
                }

                if (i == selection)
                {
                    // Takes the first state whose tagged value equals the picked prize. First
                    // throws if no state matches.
                    var winStates = m_configReader.WinStates.First(s => s.StateValue == response.values[i]).StateKey;
                    m_items[i].SequenceState(winStates, "result_shine");

                    var winResult = ((SceneObject)m_items[i].Container).FindById<BitmapTextSceneObject>("win_result");
                    // win_result is blanked here and filled in later by LastObjectRunning.
                    winResult.TextRenderer.Text = "";

                    m_win = response.values[i];
                    // A key ending in 3 gives position "3" and the label "#3".
                    m_position = winStates.Substring(winStates.Length - 1);
                    m_txtPositions[i].TextRenderer.Text = "#" + m_position;
                }
                else
                {
                    var loseStates = m_configReader.LoseStates.First(s => s.StateValue == response.values[i]).StateKey;

                    m_items[i].SetState(loseStates);

                    var loseResult = ((SceneObject)m_items[i].Container).FindById<BitmapTextSceneObject>("lose_result");
                    if (loseResult != null)
                    {
                        loseResult.TextRenderer.Text = response.values[i] + "";
                        Utils.FixTextScale(loseResult);
                    }

                    m_txtPositions[i].TextRenderer.Text = "#" + loseStates.Substring(loseStates.Length - 1);
                }
            }

            // The count is decremented after the animations start, so BackToStart sees the count
            // for the next pick.
            m_selectionsLeft--;
        }

        /// <summary>
        /// Fires when a lowest-prize box enters a state. It writes the stored prize into the picked
        /// box and sends that box to show_result_win, whose entry leads on to OnShowResults.
        /// </summary>
        private void LastObjectRunning(object sender, EventArgs eventArgs)
        {
            (sender as RoundItem).OnStateEntered -= LastObjectRunning;

            var win = ((SceneObject)m_items[m_lastSelection].Container).FindById<BitmapTextSceneObject>("win_result");
            if (win != null)
            {
                win.TextRenderer.Text = m_win + "";
                Utils.FixTextScale(win);
            }

            m_items[m_lastSelection].OnStateEntered += OnShowResults;
            m_items[m_lastSelection].SetState("show_result_win");
        }

        private void OnShowResults(object sender, EventArgs eventArgs)
        {
            (sender as RoundItem).OnStateEntered -= OnShowResults;

            // Highlights the paytable entry that matches the picked box's position.
            var winPattern = m_sceneObjectPaytable.StateMachine.FindStateById<AbstractState>("win_" + m_position);
            m_sceneObjectPaytable.StateMachine.SendEvent(new ParamEvent<string>(winPattern.Id));


            // Only the first non-picked box carries BackToStart, so the reset or finish runs once
            // per pick even though every losing box changes state.
            var isEventFired = true;
            for (var i = 0; i < m_items.Count; i++)
            {
                if (m_lastSelection != i)
                {
                    if (isEventFired)
                    {
                        m_items[i].OnStateEntered += BackToStart;
                        isEventFired = false;
                    }

                    m_items[i].SetState("show_result_lose");
                }
            }
            
        }

        /// <summary>
        /// Plays the coin sound and shows the response total, stored by StartSelectedAnimation,
        /// with comma separators.
        /// </summary>
        private void PaytableAnimation()
        {
            SoundManager.Play("coins_win", false);
            m_winText.TextRenderer.Text = StringFormater.StringSeparatedByCommaFromNumber(m_totalWin);
        }

        private void BackToStart(object sender, EventArgs eventArgs)
        {
            (sender as RoundItem).OnStateEntered -= BackToStart;
            PaytableAnimation();

            // With picks left, the shine is reset and every box is sent to back. Each box then
            // returns to up and becomes touchable again through SetStartUp. With no picks left,
            // the round reports its finish animation as complete.
            if (m_selectionsLeft >= 1)
            {
                m_shine.StateMachine.SendEvent(new ParamEvent<string>("default"));

                for (var i = 0; i < m_items.Count; i++)
                {
                    m_items[i].OnStateEntered += SetStartUp;
                    m_items[i].SetState("back");
                }
            }
            else
            {
                OnFinishAnimationCompleted();
            }
        }

        private void SetStartUp(object sender, EventArgs eventArgs)
        {
            (sender as RoundItem).OnStateEntered -= SetStartUp;

            (sender as RoundItem).SetState("up");
            (sender as RoundItem).IsTouchable = true;
        }

        protected override void OnRoundItemSelected(int selection)
        {
            // All boxes are locked before the base handling runs, so a second tap can't register
            // while the pick is pending. The coin stack then steps down to the current count.
            foreach (var item in m_items)
            {
                item.IsTouchable = false;
            }

            base.OnRoundItemSelected(selection);

            m_shine.StateMachine.SendEvent(new ParamEvent<string>("shine_" + selection));
            m_coins.StateMachine.SendEvent(new ParamEvent<string>("coins_" + m_selectionsLeft));
        }

        protected override void ButtonOnUp(GameComponent obj, AbstractTouchEvent ev)
        {
            var button = obj as Button;
            var selectedItem = m_items.FirstOrDefault(i => i.Container.Equals(button));
            // When the round ignores user selection, the index is -1. A button that matches no
            // item also gives -1 from IndexOf.
            var selection = IgnoreUserSelection ? -1 : m_items.IndexOf(selectedItem);

            OnRoundItemSelected(selection);
        }
    }
}
