/*
 * Round where the player picks one item and the win and lose states of the items are then
 * revealed. Create either builds the items through the base round or, when the scene is already
 * initialised, rebuilds them from Container using the configured name patterns. Both paths hook
 * item touches to RoundItemSelected. Once the result arrives, StartSelectedAnimation sets the
 * states, and the selected item's next state entry fires OnFinishAnimationCompleted a single time.
 */
using System;
using System.Linq;
using Evtero.Components;
using Evtero.Content;
using Evtero.Scene.V2;
using Evtero.Xml;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;

namespace ZALVETIA.Machines.Minigame.SmartMiniGameV2
{
    /// <summary>
    /// Round with one choice. In this type of round we select one item and show win prize.
    /// </summary>
    public class RoundWithOneChoice: Round
    {
        /// <summary>
        /// Used only on the reused-scene path of Create; Dispose clears it.
        /// </summary>
        public GameComponent Container;

        public RoundWithOneChoice(SlotsGame game, string path, XmlNode config): base(game, path, config, 1, ConfigReaderType.Default)
        {}

        /// <summary>
        /// Selected item index
        /// </summary>
        public int SelecedIndex { get; private set; }

        /// <summary>
        /// Selected item value
        /// </summary>
        public int SelecedValue { get; private set; }

        public bool IsSceneInitialized { get; set; }

        public override void Create(IContentManager contentManager, BonusLevelResponse response
            , Sound.ISoundManager soundManager, MinigameStartParams startParams)
        {
            if (!IsSceneInitialized)
            {
                base.Create(contentManager, response, soundManager, startParams);

                foreach (RoundItem item in m_items)
                    item.ItemSelected += RoundItemSelected;
            }
            else
            {
                // Reused scene: items are rebuilt from Container with the prize text and item
                // patterns formatted by index, then reset to up and made touchable. base.Create is
                // skipped on this path, so the sound manager is assigned here directly.
                for (int i = 0; i < m_configReader.ItemsCount; i++)
                {
                    var item = new RoundItem(Container,
                        string.Format(m_configReader.PrizeTextPattern, i),
                        string.Format(m_configReader.ItemPattern, i));
                    item.SetState("up");
                    item.IsTouchable = true;
                    item.ItemSelected += RoundItemSelected;

                    m_items.Add(item);
                }
                SoundManager = soundManager;
            }
        }

        private void RoundItemSelected(object sender, TouchEventArgs touchEventArgs)
        {
            var roundItem = sender as RoundItem;
            // All items are locked on the first touch, so only one choice reaches
            // OnRoundItemSelected.
            foreach (RoundItem item in m_items)
                item.IsTouchable = false;

            OnRoundItemSelected(m_items.IndexOf(roundItem));
        }

        public override void Restore(BonusLevelResponse mBonusStartGameMessage)
        {
        }

        public override void StartSelectedAnimation(int selection, BonusLevelResponse response, bool isMinigameFinished = false)
        {
            SelecedIndex = selection;
            for (int i = 0; i < m_items.Count; i++)
            {
                // A positive icon value is a win, and only wins have their value written as text.
                bool isWin = response.icons[i] > 0;
                if (isWin)
                    m_items[i].Text = response.icons[i].ToString();

                if (i == selection)
                {
                    SelecedValue = (int)response.icons[i];
                    // Subscribed before SetState so the state entry that SetState causes is not
                    // missed.
                    m_items[i].OnStateEntered += SelectAnimationComplete;
                    // Example: icons [0, 50, 0] with selection 1 gives item 1 the text 50 and the
                    // last win state, while items 0 and 2 take the first lose state.
                    RoundItemState itemState = isWin ? m_configReader.WinStates.Last() : m_configReader.WinStates.First();
                    m_items[i].SetState(itemState.StateKey);
                    if (!string.IsNullOrEmpty(itemState.Sound))
                    {
                        SoundManager.Play(itemState.Sound);
                    }
                }
                else
                {
                    RoundItemState itemState = isWin ? m_configReader.LoseStates.Last() : m_configReader.LoseStates.First();
                    m_items[i].SetState(itemState.StateKey);
                    if (!string.IsNullOrEmpty(itemState.Sound))
                    {
                        SoundManager.Play(itemState.Sound);
                    }
                }
            }
        }

        private void SelectAnimationComplete(object sender, EventArgs eventArgs)
        {
            // Unsubscribes before reporting, so a later state change on the same item cannot
            // finish the round twice.
            m_items[SelecedIndex].OnStateEntered -= SelectAnimationComplete;
            OnFinishAnimationCompleted();
        }

        #region IDissposable
        public override void Dispose()
        {
            base.Dispose();
            Container = null;
        }
        #endregion
    }
}
