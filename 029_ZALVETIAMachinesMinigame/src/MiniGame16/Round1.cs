/*
 * Runs a dice round that needs no player choice. A button press clears the previous throw and
 * hands control to the base round. The server response arrives through StartSelectedAnimation and
 * is only stored there. Each round item then enters either its dice-face state, matched to the
 * server icon, or the waiting state again while no response has come. Once every item has shown
 * its face, RunAnimation adds up the icons and picks the paytable entry for that sum. It then
 * shows that entry's win and either re-enables the button or finishes the mini-game when the
 * paytable animation ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Events;
using Evtero.Fsm;
using Evtero.Scene.V2;
using Evtero.Xml;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using ZALVETIA.Machines.Minigame.SmartMiniGameV2;

namespace ZALVETIA.Machines.Minigame.MiniGame16
{
    public class Round1 : RoundWithNCoiseWithoutUserSelection
	{
        /// <summary>
        /// Set by StartSelectedAnimation and set back to null by RunAnimation, so the win animation
        /// runs once per response.
        /// </summary>
        private BonusLevelResponse m_response;
		/// <summary>
		/// Counts items that have entered their face state; it is reset on each button press, and
		/// RunAnimation fires when it reaches m_items.Count.
		/// </summary>
		private int countOfStoppedDices;
		private bool m_isMinigameFinished;
        private BitmapTextSceneObject m_roundWin;
        /// <summary>
        /// Icons copied from the response so that items entering a state after RunAnimation has
        /// cleared m_response can still get their face; cleared on each button press.
        /// </summary>
        private List<long> m_icons;

        public Round1(SlotsGame game, string path, XmlNode config, int n)
			: base(game, path, config, 0, n, ConfigReaderType.RoundWithNCoiseWithoutUserSelection)
		{
		}

		#region Overrides of SmartMiniGame
        /// <summary>
        /// Clears the previous win text, paytable state, icons and stopped count before the base
        /// handles the press, so the new throw starts from zero.
        /// </summary>
        protected override void ButtonOnUp(Evtero.Components.GameComponent obj,Evtero.Events.AbstractTouchEvent ev)
		{
            if(m_roundWin != null)
            {
                m_roundWin.TextRenderer.Text = string.Empty;
            }

            if (m_configReader.PaytableStates != null)
            {
                var sceneObject = (Scene as SceneObject).FindById<SceneObject>(m_configReader.m_paytableContainer);
                sceneObject.StateMachine.SendEvent(new ParamEvent<string>("default"));
            }

            m_icons = null;
            countOfStoppedDices = 0;
            base.ButtonOnUp(obj, ev);
			UpdateLeftObjects();

			SoundManager.Play("coins_insert");
		}

		/// <summary>
		/// The selection is ignored; nothing animates here, because the win animation only starts
		/// once all dice have stopped.
		/// </summary>
		public override void StartSelectedAnimation(int selection, BonusLevelResponse response, bool isMinigameFinished = false)
		{
			m_isMinigameFinished = isMinigameFinished;
            m_response = response;             
			m_isResponseReceived = true;
		}

		#endregion

		/// <summary>
		/// Hides the base member and is attached to the paytable state's enter action, so the
		/// mini-game finishes only after that animation is done.
		/// </summary>
		private new void EnterActionOnDone()
		{
			OnFinishAnimationCompleted();
		}

		private void RunAnimation()
		{
            if(m_response == null)
            {
                return;
            }

            UpdateTotalWin(m_response);

            //fire animation -> finish
            BonusLevelResponse response = m_response;
            m_response = null;

			// Adds the icons, counting at most m_items.Count of them; the paytable index is sum -
			// 2, so icons 3 and 4 give sum 7 and entry 5.
			var sum = 0;
			for (int i = 0; i < response.icons.Count; i++)
			{
			    if (i >= m_items.Count) break;
				
				sum += (int)response.icons[i];
			}

			if (m_configReader.PaytableStates != null)
			{
				var rootScene = Scene as SceneObject;
				var paytableContainer = rootScene.FindById<SceneObject>(m_configReader.m_paytableContainer);
				var containerState = paytableContainer.StateMachine;

				// On the last throw the Done handler is attached before the state event is sent
				// below, so the end of the enter action is not missed; otherwise the button is
				// made touchable again for another throw.
				if (m_isMinigameFinished || leftCount == 0)
				{
					(((AbstractState)containerState).FindStateById<AbstractState>(m_configReader.PaytableStates[sum-2].StateKey).EnterAction as AbstractAction).Done += EnterActionOnDone;
				}
				else
				{
					m_sendToServerButton.IsTouchable = true;
					m_sendToServerButton.StateMachine.SendEvent(new ParamEvent<string>("up"));
				}
				SoundManager.Play("coins_win");

			    if (m_roundWin == null)
			    {
			        m_roundWin = paytableContainer.FindById<BitmapTextSceneObject>("winBig");
			    }
				m_roundWin.TextRenderer.Text = StringFormater.StringSeparatedByCommaFromNumber(m_configReader.PaytableStates[sum-2].StateValue);

			    containerState.SendEvent(new ParamEvent<string>(m_configReader.PaytableStates[sum-2].StateKey));
			}
		}

		#region Overrides of DynamicChoiceMiniGame

		/// <summary>
		/// Unsubscribes first so each subscription handles one state entry; while no response has
		/// been received, the item goes back to the waiting state and listens again.
		/// </summary>
		protected override void RoundItemOnOnStateEntered(object sender, EventArgs eventArgs)
		{
			var ri = sender as RoundItem;
			ri.OnStateEntered -= RoundItemOnOnStateEntered;

            if ((m_response != null) && ((m_response.icons != null)))
            {
                m_icons = m_response.icons;
                SetDiceState(ri);
            }
            else
            {
                if (m_icons != null)
                {
                    SetDiceState(ri);
                }
                else
                {
                    if (!m_isResponseReceived)
                    {
                        ri.OnStateEntered += RoundItemOnOnStateEntered;
                        ri.SetState(m_configReader.DataWithoutUserSelections.ItemStateToServer);
                    }
                }
            }
        }

        private void SetDiceState(RoundItem ri)
        {
            // The item's position in m_items selects its icon, and First throws if no win state
            // has that value.
            RoundItemState roundItemState = m_configReader.WinStates.First(w => w.StateValue == m_icons[m_items.IndexOf(ri)]);

            SoundManager.Play("dices_stop");
            ri.OnStateEntered += DiceSelected;

            ri.SetState(roundItemState.StateKey);
        }

        private void DiceSelected(object sender, EventArgs eventArgs)
        {
            (sender as RoundItem).OnStateEntered -= DiceSelected;

            countOfStoppedDices++;

            if (countOfStoppedDices == m_items.Count)
            {
                RunAnimation();
            }
        }

	    #endregion
    }
}
