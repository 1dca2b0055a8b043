/*
 * Runs a pick round where one item holds a key. KeyIndex is the key position, -1 when unknown, and
 * TotalWin is the running prize shown in m_winText. A live pick goes through the public
 * StartSelectedAnimation, which queues the private overload on the enter action of the
 * "characters" state "item<n>". That overload adds the amount, shows it on the item and plays the
 * character and title states. Restore replays saved picks the same way, and StartFinishAntimation
 * reveals the remaining items and ends the round through OnLastSelectionCompleted. Create must run
 * first, since it looks up "characters" and "title".
 */
using System;
using System.Linq;
using ReelsEngine.V2ToV3Migration;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Content;
using Evtero.Events;
using Evtero.Fsm;
using Evtero.Scene.V2;
using Evtero.Xml;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;

namespace ZALVETIA.Machines.Minigame.SmartMiniGameV2
{
    internal class RoundWithKey : Round
    {
        private GameComponent m_characters;
        private GameComponent m_title;

        public RoundWithKey(SlotsGame game, string path, XmlNode config)
            : base(game, path, config, configReaderType: ConfigReaderType.Default)
        {
            // -1 means no key is known, which makes StartFinishAntimation show "lose".
            KeyIndex = -1;
        }

        public int KeyIndex { get; set; }

        /// <summary>
        /// A running total: SetTotalWin adds to it rather than replacing it.
        /// </summary>
        public double TotalWin { get; set; }

        public override void Create(IContentManager contentManager, BonusLevelResponse response, Sound.ISoundManager soundManager, MinigameStartParams startParams)
        {
            base.Create(contentManager, response, soundManager, startParams);
            m_characters = m_scene.FindById<GameComponent>("characters");
            m_title = m_scene.FindById<GameComponent>("title");
        }

        public override void StartFinishAntimation(int selection, BonusLevelResponse response)
        {
            // show all of icons
            bool isAddLastSelectionHandlerActivator = false;
            // Icons for every position come from response.icons or, when that is null, from
            // RESTORE_ICONS widened to long. The list is indexed by item index, so it must cover
            // every item index below ItemsCount.
            var appoximationIcons = response.icons ?? response.GetAdditionalValueList<int>("RESTORE_ICONS").Select(x => (long)x).ToList();
            // The first zIcon's position marks the item shown as "result_key_dim"; -1 matches no
            // item.
            var correctionValue = (response.zIcons != null && response.zIcons.Count > 0) ? response.zIcons[0].position : -1;
            for (int i = 0; i < m_configReader.ItemsCount; i++)
            {
                if (!m_selectedItemIndexes.Contains(i))
                {
                    // Only the first unpicked item gets the completion handler, so the round
                    // finishes once, through that item.
                    if (!isAddLastSelectionHandlerActivator)
                    {
                        GetItemByIndex(i).OnStateEntered += OnLastSelectionCompleted;
                        isAddLastSelectionHandlerActivator = true;
                    }

                    // Any known key shows "win" on the title. The same state is sent once for each
                    // unpicked item.
                    string result = KeyIndex >= 0 ? "win" : "lose";
                    m_items[i].Text = appoximationIcons[i].ToString();
                    m_items[i].SetState(i == correctionValue ? "result_key_dim" : "dim");
                    m_title.GetStateMachine().SendEvent(new ParamEvent<string>(result));
                }
            }
        }

        protected override void AfterCloseStartPopup(object sender, EventArgs eventArgs)
        {
            // Swaps to round-specific music; for example, RoundId 2 plays "round2_bg_music".
            SoundManager.Stop("bg_music");
            SoundManager.Play("round" + RoundId + "_bg_music");

            SetRoundTouchable(true);
        }

        private void OnLastSelectionCompleted(object sender, EventArgs e)
        {
            var roundItem = sender as RoundItem;
            if (roundItem != null)
            {
                // The handler is removed so later state changes on this item do not finish the
                // round again.
                roundItem.OnStateEntered -= OnLastSelectionCompleted;
            }
            OnFinishAnimationCompleted();
        }

        public override void Restore(BonusLevelResponse mBonusStartGameMessage)
        {
            // The response is passed through GameRestoreHack before any of its lists are read.
            mBonusStartGameMessage.GameRestoreHack();

            var icons = mBonusStartGameMessage.icons;
            var values = mBonusStartGameMessage.values;
            var restoreIcons = mBonusStartGameMessage.GetAdditionalValueList<int>("RESTORE_ICONS");

            var total = 0;
            // Two saved formats exist. With icons, icons[i] is the picked item, values[i] is its
            // amount, and the key comes from "KEYPOSITION" if present. Without icons, values[i] is
            // the picked item, RESTORE_ICONS[selection] is its amount, and "RESTORE_KEYPOSITION"
            // must hold an int.
            if (icons != null || values != null)
            {
                int count;
                if (icons != null)
                {
                    count = mBonusStartGameMessage.icons.Count;
                    var additionalValues = mBonusStartGameMessage.additionalValues;
                    if (additionalValues.ContainsKey("KEYPOSITION"))
                        KeyIndex = (int)additionalValues["KEYPOSITION"];
                }
                else
                {
                    count = mBonusStartGameMessage.values.Count;
                    KeyIndex = (int)mBonusStartGameMessage.GetAdditionalValue<object>("RESTORE_KEYPOSITION");
                }

                for (int i = 0; i < count; i++)
                {
                    int selection, amount;
                    if (icons != null)
                    {
                        selection = (int)icons[i];
                        amount = mBonusStartGameMessage.values[i];
                    }
                    else
                    {
                        selection = values[i];
                        amount = restoreIcons[selection];
                    }

                    m_items[selection].IsTouchable = false;
                    m_items[selection].Enable = false;

                    total += amount;

                    m_selectedItemIndexes.Add(selection);
                    // Each replayed pick uses up one pick. The pick that brings the counter to
                    // zero also queues the finish reveal after its own animation.
                    m_picksAvailable--;
                    SetPicksCounter(m_picksAvailable);

                    AbstractState roundItemExitState = m_characters.GetStateMachine().FindStateById<AbstractState>("item" + selection);
                    if (m_picksAvailable > 0)
                    {
                        string idForExit = ("item" + selection);
                        // selection and amount are declared inside the loop body, so each lambda
                        // captures its own values.
                        m_queueAnimationManager.AddToQueue(() => StartSelectedAnimation(selection, mBonusStartGameMessage, amount, idForExit), roundItemExitState.EnterAction);
                    }
                    else
                    {
                        string idForExit = ("item" + selection);
                        m_queueAnimationManager.AddToQueue(() => StartSelectedAnimation(selection, mBonusStartGameMessage, amount, idForExit), roundItemExitState.EnterAction);
                        m_queueAnimationManager.AddToQueue(() => StartFinishAntimation(selection, mBonusStartGameMessage), ActionType.Default);
                    }


                }

                // Only the part of the amount not covered by the replayed picks is added now; the
                // queued animations add each pick back. For example, amount 900 with picks of 200
                // and 300 adds 400 here, then 200 and 300, ending at 900 from a starting total of
                // zero.
                SetTotalWin(mBonusStartGameMessage.amount - total);
            }
        }

        /// <summary>
        /// Adds to the running total and refreshes the win text when that object exists.
        /// </summary>
        public void SetTotalWin(double amount)
        {
            TotalWin += amount;
            if (m_winText != null)
            {
                m_winText.TextRenderer.Text = StringFormater.StringSeparatedByCommaFromNumber(TotalWin);
            }
        }

        private void StartSelectedAnimation(int selection, BonusLevelResponse response, int amount, string cahractersStateId)
        {
            double localAmount = (double)amount;
            // The key item uses "result_key" and a "key" title; other items use "result" and
            // "round".
            var result = KeyIndex == selection ? "result_key" : "result";
            var titleState = KeyIndex == selection ? "key" : "round";

            SetTotalWin(amount);
            m_items[selection].Text = localAmount.ToString();
            m_items[selection].SetState(result);

            var state = m_characters.GetStateMachine().FindStateById<AbstractState>(cahractersStateId);
            // The sound and title change are attached to the Beginning of the character state's
            // enter action, so they play when that animation starts.
            state.EnterAction.Beginning += () =>
            {
                SoundManager.Play("item");
                m_title.GetStateMachine().SendEvent(new ParamEvent<string>(titleState));
            };
            m_characters.GetStateMachine().SendEvent(new ParamEvent<string>(state.Id));
        }

        public override void StartSelectedAnimation(int localSelection, BonusLevelResponse response, bool isMinigameFinished = false)
        {
            // levelAmount is truncated to int and used as this pick's amount.
            var amount = (int)response.levelAmount;
            // The reveal runs when the response lists as many icons as there are items.
            var isFinishAnimation = response.icons != null && response.icons.Count == m_configReader.ItemsCount;
            // The server's userSelection drives the character state. If it differs from the tapped
            // item, that item is locked too, while the item text and state still use
            // localSelection.
            var selection = response.userSelection;
            if (selection != localSelection)
            {
                GetItemByIndex(selection).IsTouchable = false;
            }

            AbstractState roundItemExitState = m_characters.GetStateMachine().FindStateById<AbstractState>("item" + selection);

            if (!isFinishAnimation)
            {
                // For the key pick, the title returns to "round" when the character animation is
                // done, after "key" was shown at its start.
                if (KeyIndex == selection)
                {
                    string idForTranits = ("item" + selection);
                    m_characters.GetStateMachine().FindStateById<AbstractState>(idForTranits).EnterAction.Done += () =>
                    {
                        m_title.GetStateMachine().SendEvent(new ParamEvent<string>("round"));
                    };
                }

                string idForExit = ("item" + selection);
                m_queueAnimationManager.AddToQueue(() => StartSelectedAnimation(localSelection, response, amount, (idForExit)), roundItemExitState.EnterAction);
            }
            else
            {
                string idForExit = ("item" + selection);
                m_queueAnimationManager.AddToQueue(() => StartSelectedAnimation(localSelection, response, amount, (idForExit)), roundItemExitState.EnterAction);
                m_queueAnimationManager.AddToQueue(() => StartFinishAntimation(selection, response), ActionType.Default);
            }
        }

        protected override void OnRoundItemSelected(int selection = -1)
        {
            // A valid index with picks left locks the item, sets it to "static" and passes it on.
            // Any other case makes the whole round untouchable.
            if (selection >= 0 && m_picksAvailable != 0)
            {
                RoundItem item = GetItemByIndex(selection);
                item.IsTouchable = false;
                item.SetState("static");
                base.OnRoundItemSelected(selection);
            }
            else
            {
                SetRoundTouchable(false);
            }
        }
    }
}
