/*
 * Pick round in which the player keeps selecting items while picks remain, and the total win
 * accumulates across picks. Two counters are kept. m_picksAvailable comes from the base round.
 * FakePicksAvailable is decremented on each tap to drop taps beyond the remaining picks, and it is
 * resynced whenever the picks counter is set. When the minigame finishes, StartFinishAntimation
 * reveals the unselected items and spawns pick overlays for negative values; the first revealed
 * item's state entry reports completion. Overlays come from a separately loaded scene whose path,
 * text field and state can be overridden by config.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Content;
using Evtero.Ext;
using Evtero.Resource.Scene.V2;
using Evtero.Scene.V2;
using Evtero.Scene.V2.Builders.V2;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;

namespace ZALVETIA.Machines.Minigame.SmartMiniGameV2
{
    public class RoundWithPicks: Round
    {
        /// <summary>
        /// Tap-side copy of the picks count; see ButtonOnUp.
        /// </summary>
        protected int FakePicksAvailable;

        /// <summary>
        /// Defines a state of additional picks items
        /// </summary>
        string AdditionalStateName;

        /// <summary>
        /// Defines a text filed path of addtional picks items
        /// </summary>
        string AdditionalTextName;

        /// <summary>
        /// Defines a scene path of additional picks items
        /// </summary>
        string AdditionalScenePath;

        /// <summary>
        /// Total prgessiv win
        /// </summary>
        public double TotalWin { get; set; }

        /// <summary>
        /// Pick overlays created by GetPicksItem, kept so Dispose can dispose them.
        /// </summary>
        private List<RoundItem> m_picksItems = new List<RoundItem>();

        public RoundWithPicks(SlotsGame game, string path, Evtero.Xml.XmlNode config, int roundId = 1)
            : base(game, path, config, roundId, ConfigReaderType.Default)
        {
            // Reads optional child elements of the form item name/value. Unknown names are
            // ignored, and unset fields fall back to defaults in GetPicksItem and
            // StartFinishAntimation.
            if (config != null) {
                foreach (Evtero.Xml.XmlNode item in config.Elements()) {
                    if (item.Name == "item") {
                        switch (item.Attribute("name")) {
                            case "additionalTextName" : AdditionalTextName = item.Attribute("value"); break;
                            case "additionalScenePath" : AdditionalScenePath = item.Attribute("value"); break;
                            case "additionalStateName" : AdditionalStateName= item.Attribute("value"); break;
                        }
                    }
                }
            }

        }

        public override void Create(IContentManager contentManager, BonusLevelResponse response
            , Sound.ISoundManager soundManager, MinigameStartParams startParams)
        {
            base.Create(contentManager, response, soundManager, startParams);

            // The tap counter starts from the base count once the base round is created.
            FakePicksAvailable = m_picksAvailable;
        }

        public override void SetPicksCounter(int count)
        {
            base.SetPicksCounter(count);

            FakePicksAvailable = m_picksAvailable;
        }

        private void OnLastSelectionCompleted(object sender, EventArgs e)
        {
            var actor = sender as RoundItem;

            if (actor != null)
                actor.OnStateEntered -= OnLastSelectionCompleted;

            OnFinishAnimationCompleted();
        }

        public override void SetRoundTouchable(bool isTouchable)
        {
            // Items already selected stay untouchable even when the round is made touchable.
            for (int i = 0; i < m_items.Count; i++)
                if (!m_selectedItemIndexes.Contains(i))
                    m_items[i].IsTouchable = isTouchable;
        }

        public override void StartSelectedAnimation(int selection, BonusLevelResponse response, bool isMinigameFinished = false)
        {
            if (isMinigameFinished)
            {
                SetRoundTouchable(false);
            }

            if (isMinigameFinished)
            {
                m_queueAnimationManager.AddToQueue(() => StartFinishAntimation(selection, response));
            }
        }

        public override void StartFinishAntimation(int selection, BonusLevelResponse response)
        {
            bool wasWinStateSet = false;
            // Values come from the response icons or, when icons is null, from RESTORE_ICONS
            // converted to long. Either list must hold at least ItemsCount entries, since it is
            // indexed before selected items are skipped.
            var winArray = response.icons ?? response.GetAdditionalValueList<int>("RESTORE_ICONS").Select(x => (long)x).ToList();

            for (int i = 0; i < m_configReader.ItemsCount; i++)
            {
                long itemValue = winArray[i];
                if (m_selectedItemIndexes.Contains(i)) continue;

                // Only the first unselected item gets the completion hook, so
                // OnFinishAnimationCompleted fires once rather than once per item.
                if (!wasWinStateSet)
                {
                    GetItemByIndex(i).OnStateEntered += OnLastSelectionCompleted;
                    wasWinStateSet = true;
                }

                m_items[i].NumberText = itemValue;

                string state;

                // Positive values take the second win state; zero and negative values take the
                // second lose state. Each has a fixed fallback when fewer than two states are
                // configured. Example: values [10, 0, -2] give a win, a lose, and a lose plus a
                // picks overlay showing -2.
                if (itemValue > 0)
                {
                    state = m_configReader.WinStates.Count > 1 ?
                        m_configReader.WinStates[1].StateKey : "result_win_dim";
                }
                else
                {
                    state = m_configReader.LoseStates.Count > 1 ?
                        m_configReader.LoseStates[1].StateKey : "result_pick_dim";

                    if (itemValue < 0)
                    {
                        var picksItem = GetPicksItem();
                        picksItem.NumberText = itemValue;
                        picksItem.Container.GetTransformModel().Position = m_items[i].Container.GetTransformModel().Position;
                        picksItem.Container.DrawOrder = int.MaxValue;
                        m_scene.AddChild(picksItem.Container);

                        picksItem.SetState(!string.IsNullOrEmpty(AdditionalStateName) ? AdditionalStateName : "dim");
                    }
                }

                m_items[i].SetState(state);
            }
        }

        public override void Restore(BonusLevelResponse mBonusStartGameMessage)
        {
        }

        protected virtual RoundItem GetPicksItem(int selectedItem = -1)
        {
            // A positive index returns that existing item. Otherwise a new overlay is built from
            // the root of the picks scene and tracked for disposal.
            if (selectedItem > 0)
            {
                return m_items[selectedItem];
            }

            var sceneBuilder = new SceneBuilder(Game, m_contentManager);
            SceneResource pickScene = m_contentManager.Load<SceneResource>(!string.IsNullOrEmpty(AdditionalScenePath) ?
                AdditionalScenePath : "bonus/round1/picks.object");
            SceneObject so = sceneBuilder.BuildSceneObject<SceneObject>("root", pickScene);
            var roundItem = new RoundItem(so, !string.IsNullOrEmpty(AdditionalTextName) ?
                AdditionalTextName : "picks_text");
            m_picksItems.Add(roundItem);
            return roundItem;
        }

        protected override void ButtonOnUp(Evtero.Components.GameComponent obj, Evtero.Events.AbstractTouchEvent ev)
        {
            // Example: with one pick left, the first tap takes the counter to 0 and passes, and a
            // second tap takes it to -1 and is dropped until SetPicksCounter resyncs it.
            FakePicksAvailable--;
            if (FakePicksAvailable >= 0)
            {
                base.ButtonOnUp(obj, ev);
            }
        }

        protected override void OnRoundItemSelected(int selection = -1)
        {
            // A selection is accepted only for a real index while picks remain; the item is locked
            // before the selection is fired.
            if ((selection >= 0) && (m_picksAvailable != 0))
            {
                m_selectedItemIndexes.Add(selection);
                GetItemByIndex(selection).IsTouchable = false;
                FireRoundItemSelected(selection);
            }
        }

        protected void SetTotalWin(double amount)
        {
            // Adds to the total rather than replacing it, so callers pass a single pick's amount;
            // the text shows the running total with comma separators.
            TotalWin += amount;

            if (m_winText != null)
                m_winText.TextRenderer.Text = StringFormater.StringSeparatedByCommaFromNumber(TotalWin);
        }

        protected override void ShowIntroScene(MinigameStartParams startParams, BonusLevelResponse response)
        {
        }

        #region IDissposable

        public override void Dispose()
        {
            // Overlays are disposed before the base round, then the list reference is dropped.
            if (m_picksItems != null)
            {
                foreach (RoundItem picksItem in m_picksItems)
                {
                    picksItem.Dispose();
                }
                m_picksItems.Clear();
            }
            m_picksItems = null;
            base.Dispose();
        }
        #endregion
    }
}
