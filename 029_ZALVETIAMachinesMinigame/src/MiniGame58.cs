/*
 * Runs a level-by-level pick bonus in which each pick yields a value whose sign (positive,
 * negative or zero) chooses the displayed state. For each server response, GetRoundMessages sends
 * the pick result. On every round except the one before LastRoundIndex, it then sends the other
 * nonzero cells and a dimmed reveal of all cells. It ends with either a pick result plus a switch
 * to the next round, or the finish round once the game is over. Restore rebuilds the running total
 * across all played levels and replays only the last level through the same method.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Minigame.MiniGamePluginV3;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure.Messaging;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Slots.Common.Plugin;

namespace ZALVETIA.Machines.Minigame
{
    public class MiniGame58 : MiniGamePluginV3.MiniGamePluginV3
    {
        public MiniGame58(IGameService gameService, MinigameStartParams startParams, SlotsGame game)
            : base(1, 58, gameService, startParams, game)
        {
        }

        protected override INextRoundMessage CreateRestoreMessages(BonusLevelResponse bonusMessage)
        {
            // Each icon is one played level: the last one's round opens and its pick is replayed,
            // which moves on to the round their count names. With no icons, nothing is replayed
            // and play resumes at round 0.
            var levelNumber = bonusMessage.icons != null ? bonusMessage.icons.Count : 0;
            var nextRoundMessage = new RoundMessage(MessageResult.RoundOpenResult);
            if (bonusMessage.icons != null && bonusMessage.icons.Any())
            {
                var totalWin = 0;
                var amount = 0;
                var restoredValues = new List<int>();
                var iconsLength = bonusMessage.icons.Count - 1;
                // Levels with a positive icon add that icon; the others add the positive cells of
                // their saved values instead. For example, icons [5, 0] with saved level 1 [3, -2,
                // 0] give totals 5, then 8.
                for (var i = 0; i < iconsLength + 1; i++)
                {
                    restoredValues = GetRestoredValues(bonusMessage.savedDataByLevels, i);
                    amount = (int)bonusMessage.icons[i];
                    if (amount > 0)
                    {
                        totalWin += amount;
                    }
                    else
                    {
                        totalWin +=
                            restoredValues.Where(
                                x => { return x > 0; }).
                                Sum();
                    }

                    // The opening message gets the total from before the last level, since the
                    // replay of that level carries the full total.
                    if (i < iconsLength)
                    {
                        nextRoundMessage.TotalWin = totalWin;
                    }
                }
                // After the loop, amount and restoredValues hold the last level's data, which is
                // replayed with its stored choice at round iconsLength.
                var userChoise = bonusMessage.userChoices[iconsLength];
                RestoreMessages.AddRange(GetRoundMessages(totalWin, amount, userChoise, restoredValues, iconsLength, null));
            }
            return new NextRoundMessage(System.Math.Max(0, levelNumber - 1), nextRoundMessage);
        }

        protected override IEnumerable<IMessageCore> ConvertResponseToMessage(BonusLevelResponse response, int localSelection)
        {
            var totalWin = (int)response.amount;
            var selected = (int)response.levelAmount;
            return GetRoundMessages(totalWin, selected, response.userSelection, response.values, MiniGameEngine.CurrentRoundIndex, response);
        }

        protected override IRoundMessage GetFinishMessage(BonusLevelResponse response, string formula = null)
        {
            // Only finish type 2 gets a formula built from total win, total bet and level amount;
            // other types pass null to the base.
            var finishFormula = response.bonusFinishType == 2
                ? BonusHelper.GetFinishFormula(response.totalWin, response.totalbet, (int)response.levelAmount)
                : null;
            return base.GetFinishMessage(response, finishFormula); 
        }

        /// <summary>
        /// Lazy iterator, so BonusGameState and the engine's round indexes are read as the caller
        /// enumerates; restore enumerates it at once through AddRange.
        /// </summary>
        private IEnumerable<IMessageCore> GetRoundMessages(int totalWin, int selected, int selectedIndex,
            List<int> values, int roundIndex, BonusLevelResponse response)
        {
            var roundMessage = GetRoundMessage(totalWin, 0, selected, selectedIndex);
            roundMessage.AllValues = values.Cast<object>();
            roundMessage.SetValue("State", GetState(selected, false));
            yield return roundMessage;

            // The round just before LastRoundIndex skips the reveal: no other cells and no thanks
            // screen are shown there.
            if (roundIndex != MiniGameEngine.LastRoundIndex - 1)
            {
                if (selected != 0)
                {
                    // A positive pick produces a click result and a negative one a confirmation
                    // prompt; a zero pick sends neither.
                    var message = new RoundMessage(selected > 0
                        ? MessageResult.ButtonClicked
                        : MessageResult.AreYouSure)
                    {
                        TotalWin = totalWin
                    };

                    var indexes = new List<int>();
                    var dim = new List<int>();

                    // Only nonzero cells are listed, with their positions in Indexes and their
                    // states in the same order.
                    for (var i = 0; i < values.Count; i++)
                    {
                        if (values[i] != 0)
                        {
                            indexes.Add(i);
                            dim.Add(values[i]);
                        }
                    }

                    message.SetValue("Indexes", indexes);
                    message.States = dim.Select(x => GetState(x, false));
                    yield return message;
                }
                yield return GetLastRoundMessage(values);
            }

            var nextRoundIndex = roundIndex + 1;
            IRoundMessage nextMessage = new RoundMessage(MessageResult.RoundOpenResult)
            {
                TotalWin = totalWin
            };
            // Game over jumps straight to LastRoundIndex; WinType is "win" only when it ends on
            // the round just before it.
            if (BonusGameState == BonusState.GameOver)
            {
                nextRoundIndex = MiniGameEngine.LastRoundIndex;
                nextMessage = GetFinishMessage(response);
                nextMessage.SetValue("WinType", roundIndex == MiniGameEngine.LastRoundIndex - 1 ? "win" : "lose");
            }
            else
            {
                // Otherwise a pick result is sent before moving one round on.
                yield return new RoundMessage(MessageResult.BonusPickResult);
            }

            yield return new NextRoundMessage(nextRoundIndex, nextMessage);
        }

        private IRoundMessage GetLastRoundMessage(IEnumerable<int> values)
        {
            var lastRoundMessage = new RoundMessage(MessageResult.ThanksScreen);
            lastRoundMessage.States = values.Select(x => GetState(x, true));
            return lastRoundMessage;
        }

        /// <summary>
        /// Maps a value's sign to a state name: positive gives the text state, negative the window
        /// state and zero the lose state, and isDim switches each to its dimmed form.
        /// </summary>
        private string GetState(int value, bool isDim)
        {
            var window = "win_all";
            var text = "win_txt";
            var lose = "lose";
            if (isDim)
            {
                window = "dim_win";
                text = "dim_text";
                lose = "dim_lose";
            }
            if (value != 0)
            {
                return value > 0 ? text : window;
            }
            return lose;
        }

        /// <summary>
        /// savedDataByLevels must be a list of per-level lists of boxed ints, because
        /// Cast&lt;int&gt; only unboxes.
        /// </summary>
        private List<int> GetRestoredValues(object savedDataByLevels, int index)
        {
            return ((savedDataByLevels as IList)[index] as IList).Cast<int>().ToList();
        }
    }
}
