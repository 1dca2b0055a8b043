/*
 * Runs the pick round of minigame 30 by matching each pick's response amount against prize values.
 * Prizes are seeded from the response values, or from the RESTORE_ICONS list on restore. Each pick
 * adds the picked item to its matching prize and plays either the "Selection" executor sequence
 * or, on the last pick, "SelectionFinished" with two extra named actions. On restore, the icon and
 * value lists are turned into a queue of per-pick responses that replay progress. Every prize
 * lookup uses First, so an amount that matches no prize value throws InvalidOperationException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Minigame.SmartMiniGameV2;
using Evtero.Components;
using Evtero.Content;
using Evtero.Scene.V2;
using Evtero.Xml;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Slots.Common.Plugin;
using AbstractAction = Evtero.Actions.AbstractAction;

namespace ZALVETIA.Machines.Minigame.MiniGame30.MiniGame
{
    public class WaikikiTikiRound : RoundWithPrizes
    {
        private readonly List<SceneObject> _characters = new List<SceneObject>();

        public WaikikiTikiRound(SlotsGame game, string path, XmlNode config, int roundId = 1)
            : base(game, path, config, roundId)
        {
        }

        public override void Create(IContentManager contentManager, BonusLevelResponse response, ZALVETIA.Machines.Sound.ISoundManager soundManager, MinigameStartParams startParams)
        {
            base.Create(contentManager, response, soundManager, startParams);
            // On restore, the prize values come from the "RESTORE_ICONS" additional list instead
            // of response.values.
            SetPrizes(startParams.IsRestored ? response.GetAdditionalValueList<int>("RESTORE_ICONS") : response.values);
        }

        protected override void ShowIntroScene(MinigameStartParams startParams, BonusLevelResponse response)
        {
        }

        /// <summary>
        /// Yields the matching prize's index, level and selection, which become the first three
        /// executor arguments.
        /// </summary>
        private IEnumerable<object> GetExecutorParameters(BonusLevelResponse response)
        {
            var prize = Prizes.First(x => x.Value == (long)response.amount);
            yield return prize.Index;
            yield return prize.Level;
            yield return prize.Selection;
        }

        protected override void LaunchSelectedAnimation(int selection, BonusLevelResponse response, bool isMinigameFinished = false)
        {
            var character = Prizes.First(x => x.Value == (long)response.amount);

            // Only a level of exactly 3 yields "win3". For example, prizes at levels 1, 3, 2, 3
            // append "default", "win3", "default", "win3" after the three prize values.
            var arguments = GetExecutorParameters(response)
                .Concat(Prizes.Select(x => x.Level == 3 ? "win3" : "default")).ToArray();

            // Every prize at level 3 or higher switches its collected items to the stat state and
            // then to the glow state.
            Prizes.ForEach(prize =>
            {
                if (prize.Level >= 3)
                {
                    prize.SetItemsState(string.Format("character{0}_stat", prize.Index));
                    prize.SetItemsState(string.Format("character{0}_glow", prize.Index));
                }
            });

            // For a level 3+ prize with index 2 the state string is "character2, character2_glow";
            // otherwise it is "character2".
            m_items[selection].SetState(character.Level >= 3 ?
                string.Format("character{0}, character{0}_glow", character.Index)
                : string.Format("character{0}", character.Index));

            if (!isMinigameFinished)
            {
                m_executorStates.Execute(Scene, "Selection", arguments);
            }
            else
            {
                // These actions are supplied by name to the "SelectionFinished" sequence, which
                // decides when they run.
                Dictionary<string, AbstractAction> extendedActions = new Dictionary<string, AbstractAction>()
                {
                    {"LastSelectAction", CreateExecutorAction(new Action(() => {
                        // icons[i] is paired with m_items[i] by position. For items of other
                        // prizes, an item the prize holds becomes "characterN_stat" and any other
                        // item becomes "characterN_dim". Items of the selected prize are left
                        // untouched.
                        for (int i = 0; i < response.icons.Count; ++i)
                        {
                            var icon = response.icons[i];
                            var prize = Prizes.First(x => x.Value == icon);
                            var item = m_items[i];
                            if (prize.Index != character.Index)
                            {
                                item.SetState(prize.ContainsItem(item) ?
                                string.Format("character{0}_stat", prize.Index)
                                : string.Format("character{0}_dim", prize.Index));
                            }
                        }
                    }))},
                    { "PlayFinishSound", CreateExecutorAction(new Action(() =>
                    {
                        SoundManager.Stop("bg_music");
                        SoundManager.Play("end_win", false, false);
                    }))},
                };
                m_executorStates.Execute(Scene, "SelectionFinished", arguments, extendedActions);
            }
            // "item_win" plays on every pick, including the last one.
            SoundManager.Play("item_win", false, false);
        }

        protected override void FillUpPrizes(int selection, BonusLevelResponse response)
        {
            var currPrize = Prizes.First(x => x.Value == (long)response.amount);
            // The selection index is stored with the item so the prize knows which slot it came
            // from.
            currPrize.AddItem(m_items[selection], selection);
        }

        protected override Queue<BonusLevelResponse> CreateRestoreQueue(BonusLevelResponse bonusMessage)
        {
            // Worked example: values [10,20,10] with icons [4,7,2] gives three responses. The
            // first has icons [4], amount 10; the second has icons [7], amount 20; the third has
            // icons [4,2], amount 10, userSelection 2.
            var stk = new Queue<BonusLevelResponse>(bonusMessage.icons.Count);

            var values = bonusMessage.values;
            var icons = bonusMessage.icons;
            for (int i = 0; i < icons.Count; ++i)
            {
                // LastOrDefault finds the latest earlier response with the same amount, so icons
                // accumulate per amount across picks.
                var prevResponse = stk.LastOrDefault(x => Convert.ToInt64(x.amount) == Convert.ToInt64(values[i]));
                var response = new BonusLevelResponse();
                response.icons = prevResponse != null ? new List<long>(prevResponse.icons) : new List<long>(1);
                response.icons.Add(icons[i]);
                response.amount = values[i];
                response.userSelection = (int)icons[i];
                stk.Enqueue(response);
            }
            return stk;
        }

        protected override void AfterAddFinishPopup(object sender, GameComponent scene)
        {
            // Null entries are skipped. Every remaining character is removed from the round scene
            // and disposed.
            foreach (var character in _characters.Where(c => c != null))
            {
                (Scene as SceneObject).RemoveChild(character, ComponentRemoveMode.Dispose);
            }
        }
    }
}
