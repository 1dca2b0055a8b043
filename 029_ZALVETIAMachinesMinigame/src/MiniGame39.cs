/*
 * Runs a three-pick bonus in which each pick is classed by its value. A positive value marks a cat
 * as lost, counting down from index 2, and adds to a running total. A zero value marks a cat as
 * won, counting up from index 0. The overridden GetRoundMessage keeps these counters and the total
 * for both restored and live picks. When the bonus finishes, further messages show any cat still
 * unmarked, the zIcons values and whether no pick had a positive value.
 */
using ZALVETIA.Machines.Minigame.MiniGamePluginV3;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure.Messaging;
using Evtero;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Slots.Common.Plugin;
using System.Collections.Generic;
using System.Linq;

namespace ZALVETIA.Machines.Minigame
{
    public class MiniGame39 : MiniGamePluginV3.MiniGamePluginV3
    {
        private const string LoseCatState = "lose";
        private const string WinCatState = "win";

        private int _picks;
        private int _catIndex;
        /// <summary>
        /// Next cat to mark lost on a positive pick; it counts down from 2 and is -1 after three
        /// positive picks.
        /// </summary>
        private int _catMaxIndex;
        /// <summary>
        /// Sum of positive selected values; it replaces TotalWin on every round message.
        /// </summary>
        private long _startIncrementValue;

        public MiniGame39(IGameService gameService, MinigameStartParams startParams, SlotsGame game) : base(1, 39, gameService, startParams, game)
        {
            _catMaxIndex = 2;
            _catIndex = 0;
        }

        protected override void InitializeStartMessage(IRoundMessage message, BonusLevelResponse bonusMessage)
        {
            message.Picks = _picks = 3;
            message.SetValue("CatValues", bonusMessage.values);
            message.SetValue("CatIndexes", new[] { 0, 1, 2 });
        }

        protected override INextRoundMessage CreateRestoreMessages(BonusLevelResponse bonusMessage)
        {
            var message = new RoundMessage(MessageResult.Bonus);
            // Also resets _picks to 3 before the saved picks are replayed.
            InitializeStartMessage(message, bonusMessage);

            var restoreIcons = bonusMessage.GetAdditionalValueList<int>("RESTORE_CHOISES");
            var restoreValues = bonusMessage.GetAdditionalValueList<int>("RESTORE_ICONS");

            // Here values pair with picks by index, and each is added back, so currentWin ends at
            // levelAmount.
            var currentWin = (int) bonusMessage.levelAmount - restoreValues.Sum();

            for (var i = 0; i < restoreIcons.Count; i++)
            {
                var iconIndex = restoreIcons[i];
                var restoreValue = restoreValues[i];
                currentWin += restoreValue;

                // The override recomputes TotalWin from _startIncrementValue, so currentWin
                // reaches only the base builder.
                var roundMessage = GetRoundMessage(currentWin, --_picks, restoreValue, iconIndex);
                roundMessage.SetPicksManually = true;

                RestoreMessages.Add(roundMessage);
            }

            return new NextRoundMessage(1, message);
        }

        protected override IEnumerable<IMessageCore> ConvertResponseToMessage(BonusLevelResponse response, int localSelection)
        {
            var totalWin = (int) response.amount;
            var value = (int) response.levelAmount;
            yield return GetRoundMessage(totalWin, --_picks, value, response.userSelection);

            if (BonusGameState == BonusState.Finished)
            {
                // At least one cat was never marked lost, so this message points CatIndex at the
                // highest one left.
                if (_catMaxIndex >= 0)
                {
                    var fakeMessage = new RoundMessage(MessageResult.Bonus)
                    {
                        Result = MessageResult.Bonus,
                        TotalWin = totalWin
                    };

                    SetCatIndex(fakeMessage, _catMaxIndex);
                    SetDefaultStarPosition(fakeMessage);
                    yield return fakeMessage;
                }

                var lastMessage = new RoundMessage(MessageResult.Bonus)
                {
                    Result = MessageResult.Final,
                    TotalWin = totalWin
                };

                SetFinishAnimationValues(lastMessage, response.zIcons.OfType<Icon>().Select(x => x.value).ToList());
                yield return lastMessage;

                var finalMessage = GetFinishMessage(response);
                // WinAllCats is win only while _catMaxIndex is still 2, that is, when no pick had
                // a positive value.
                SetWinCat(finalMessage, _catMaxIndex == 2);
                yield return new NextRoundMessage(2, finalMessage);
            }
        }

        protected override IRoundMessage GetRoundMessage(long totalWin, int picks, int selectedValue, int selectionIndex)
        {
            var message = base.GetRoundMessage(totalWin, picks, selectedValue, selectionIndex);
            if (message.SelectedValue > 0)
            {
                // Post-decrement: the current cat is marked, and the next positive pick moves one
                // lower. With picks 0, 10 and 5: cat 0 is won, then cat 2 lost with total 10, then
                // cat 1 lost with total 15; at the finish _catMaxIndex is 0, so the extra message
                // shows cat 0 and WinAllCats is lose.
                SetLoseState(message, _catMaxIndex--);
                message.Result = MessageResult.BestChoice;
                _startIncrementValue += message.SelectedValue;
            }
            else
            {
                SetWinState(message, _catIndex++);
                message.Result = MessageResult.Good;
            }

            message.TotalWin = _startIncrementValue;
            SetDefaultStarPosition(message);

            return message;
        }

        private void SetCatIndex(IRoundMessage message, int index)
        {
            message.SetValue("CatIndex", index);
        }

        private void SetDefaultStarPosition(IRoundMessage message)
        {
            message.SetValue("DefaultStarPosition", new Vector2D(-100, -100));
        }

        private void SetFinishAnimationValues(IRoundMessage message, List<int> values)
        {
            // Zero values get win_dim and others lose_dim, the same zero-is-win split the round
            // messages use.
            var states = values.Select(x => x == 0 ? "win_dim" : "lose_dim");
            message.OtherValues = values.Cast<object>();
            message.SetValue("States", states);
        }

        private void SetWinCat(IRoundMessage message, bool maxWin)
        {
            message.SetValue("WinAllCats", maxWin ? WinCatState : LoseCatState);
        }

        private void SetWinState(IRoundMessage message, int winIndex)
        {
            var indexes = new List<int>();
            var states = new List<string>();

            indexes.Add(winIndex);
            states.Add(WinCatState);

            // Each win after the first also marks the previous cat lost.
            if (winIndex > 0)
            {
                indexes.Add(winIndex - 1);
                states.Add(LoseCatState);
            }

            SetCatStates(message, indexes, states);
            SetCatIndex(message, winIndex);
        }

        private void SetLoseState(IRoundMessage message, int loseIndex)
        {
            // Passes one index and one state rather than lists; SetCatStates takes object, so
            // either shape is stored as given.
            SetCatStates(message, loseIndex, LoseCatState);
        }

        private void SetCatStates(IRoundMessage message, object indexList, object states)
        {
            message.SetValue("CatIndexes", indexList);
            message.SetValue("CatStates", states);
        }
    }
}
