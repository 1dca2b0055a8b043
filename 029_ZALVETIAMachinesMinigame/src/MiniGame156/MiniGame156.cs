/*
 * Runs a 15-pick jackpot game where each pick reveals one of four jackpot tiers or a double,
 * counted per result id in _progress. The start or restore builds the jackpot table that the
 * finish formula reads later, so one of them must run before the game completes. Each live pick
 * removes its slot, counts its result and yields a selection message; once the base state reports
 * completion, it also yields a reveal of all icons and a finish message with popup id and formula.
 * A restore replays saved picks through the same counter so the counts match a live game.
 */
using Evtero.Utils;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Minigame;
using ZALVETIA.Machines.Minigame.MiniGamePluginV3;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure.Messaging;
using Evtero.Ext;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Slots.Common.Plugin;

namespace ZALVETIA.Machines.Minigame.MiniGame156
{
    public class MiniGame156 : MiniGamePluginWithIdleTimer
    {
        protected const int WinStepsCount = 3;
        protected const int PicksCount = 15;
        private long[] _jackpotPrizes;
        private const int DoubleWinResultId = 4;
        private const string WinIdKey = "WinId";
        private const int MaxJackpotId = 4;

        /// <summary>
        /// Five counters, one for each WinResult id 0 to 4: mini, minor, major, mega and double.
        /// </summary>
        protected readonly MiniGameWinProgress _progress = new WinProgress(WinStepsCount + 2);

        protected override int IdleAnimationMinInterval => 3000;

        protected override int IdleAnimationMaxInterval => 4000;

        public MiniGame156(IGameService gameService, MinigameStartParams startParams, int subGameId, SlotsGame game)
            : base(1, subGameId, gameService, startParams, PicksCount, game)
        {
        }

        protected override void InitializeStartMessage(IRoundMessage initMessage, BonusLevelResponse response)
        {
            initMessage.Picks = PicksCount;

            double[] prizes = response.bonusGamePrizes;
            List<int> values = response.values;

            // Each prize is values[i] times the total bet plus prizes[i], truncated; values 10,
            // bet 2, prize 0.5 gives 20. values needs at least as many entries as prizes.
            _jackpotPrizes = new long[prizes.Length];

            for (int i = 0; i < prizes.Length; i++)
            {
                _jackpotPrizes[i] = (long)(values[i] * response.totalbet + prizes[i]);
            }

            initMessage.AllValues = _jackpotPrizes.Cast<object>();
        }

        protected override INextRoundMessage CreateRestoreMessages(BonusLevelResponse restore)
        {
            RoundMessage roundMessage = new RoundMessage(MessageResult.ItemSelection);
            // A restore builds the jackpot table and the picks as the start does: the finish's
            // formula reads the table.
            InitializeStartMessage(roundMessage, restore);

            // Saved positions and won icons are paired by index, so the selection list must be at
            // least as long as the icon list.
            List<int> selectedValues = restore.GetAdditionalValueList<int>("USER_CHOISE_IN_NEW_LEWEL");
            List<int> winValues = restore.GetAdditionalValueList<int>("RESTORE_ICONS");

            if (winValues != null && selectedValues != null)
            {
                for (int i = 0; i < winValues.Count; i++)
                {
                    BonusLevelResponse response = new BonusLevelResponse
                    {
                        levelAmount = winValues[i],
                        userSelection = selectedValues[i]
                    };

                    // Restored slots leave the not-selected set just as live picks do in
                    // ConvertResponseToMessage.
                    _notSelectedItems.Remove(selectedValues[i]);

                    // Going through GenerateRestoreMessage makes _progress count each restored
                    // pick again, rebuilding the per-tier totals.
                    RestoreMessages.Add(GenerateRestoreMessage(response, response.userSelection));
                }
            }

            return new NextRoundMessage(0, roundMessage);
        }

        protected IMessageCore GenerateRestoreMessage(BonusLevelResponse response, int localSelection)
        {
            // Counting happens before the message is built, so the step read in GetMessage or
            // GetDoubleMessage includes this pick.
            IMiniGameWinResult winResult = _progress.Readin(response);

            if (winResult.Id != DoubleWinResultId)
            {
                // Restored picks use the processing and selection results rather than the live
                // animation and dialog results.
                return GetMessage(response.userSelection, MessageResult.DoItemProcessingState, winResult);
            }

            return GetDoubleMessage(response.userSelection, MessageResult.ItemSelection, winResult);
        }

        protected override IEnumerable<IMessageCore> ConvertResponseToMessage(BonusLevelResponse response, int localSelection)
        {
            _notSelectedItems.Remove(localSelection);

            IMiniGameWinResult winResult = _progress.Readin(response);

            IMessageCore selectMessage;
            if (winResult.Id == DoubleWinResultId)
            {
                selectMessage = GetDoubleMessage(response.userSelection, MessageResult.WinDialog, winResult);
            }
            else
            {
                selectMessage = GetMessage(response.userSelection, MessageResult.ItemWinAnimation, winResult);
            }

            yield return selectMessage;

            // The counts already include this pick.
            List<int> steps = _progress.GetSteps();

            if (BonusGameState == BonusState.Completed)
            {
                // The idle timer is stopped before the closing messages, so no idle animation
                // plays during the finish.
                this.StopTimer();

                // Every board icon is mapped to its result id, and every counter that reached
                // three is marked "show".
                yield return new RoundMessage(MessageResult.DoProcessItems)
                {
                    AllValues = response.icons.Select(WinResult.Parse).Select(x => (object)x.Id),
                    OtherValues = steps.Select(x => x < WinStepsCount ? "default" : "show")
                };

                // This is the first counter with exactly three hits; GetFinishPopupId turns tier 0
                // (mini) into popup 4 and tier 3 (mega) into popup 1.
                int winJpIndex = steps.FindIndex(val => val == WinStepsCount);

                yield return new NextRoundMessage(GetFinishPopupId(winJpIndex), GetFinishMessage(response, GetFormula(response, winJpIndex)));
            }
        }

        private string GetFormula(BonusLevelResponse response, int winJpIndex)
        {
            long jpWinAmount = _jackpotPrizes[winJpIndex];
            // The coin part is whatever the total win holds beyond the jackpot; total 150 with
            // jackpot 100 gives "100 + 50".
            long coinWinAmount = (long)response.totalWin - jpWinAmount;

            // With no multiplier above 1 the formula is empty, and GetFinishMessage then picks the
            // single popup.
            if (response.multiplayer <= 1)
            {
                return string.Empty;
            }

            return $"{jpWinAmount.ToCommaSeparatedString()} + {coinWinAmount.ToCommaSeparatedString()}";
        }

        protected IMessageCore GetMessage(int userSelection, MessageResult messageResult, IMiniGameWinResult winResult)
        {
            List<int> steps = _progress.GetSteps();

            RoundMessage message = new RoundMessage(messageResult)
            {
                SelectionArgs = base.GetSelectionArgs(userSelection)
            };

            message.SetValue(WinIdKey, winResult.Id);
            message.SetValue("WinResult", winResult.Name);
            message.SetValue("WinProgress", steps);

            int step = _progress.GetStep(winResult);

            message.SetValue("WinStep", step);

            // The sound is "play2" when this result's step is 2, one below the three needed, and
            // "play3" otherwise.
            message.SetValue("AdditionalSound", step == WinStepsCount - 1 ? "play2" : "play3");

            return message;
        }

        protected IMessageCore GetDoubleMessage(int userSelection, MessageResult messageResult, IMiniGameWinResult winResult)
        {
            RoundMessage message = new RoundMessage(messageResult)
            {
                SelectionArgs = base.GetSelectionArgs(userSelection)
            };

            message.SetValue(WinIdKey, winResult.Id);

            int step = _progress.GetStep(winResult);

            // The double shows "double_win" only when its step reaches three, otherwise "show".
            message.SetValue("DoubleAnimationId", step == WinStepsCount ? "double_win" : "show");
            return message;
        }

        protected override IRoundMessage GetFinishMessage(BonusLevelResponse response, string formula = null)
        {
            RoundMessage finishMessage = new RoundMessage(MessageResult.ItemSelection);

            finishMessage.SetValue("TotalWinResult", (long)response.totalWin);
            finishMessage.SetValue("FinishFormula", formula);
            // Any formula other than the empty string, null included, selects the double popup.
            finishMessage.SetValue("FinishPopupState", formula != string.Empty ? "double" : "single");

            return finishMessage;
        }

        protected int GetFinishPopupId(int jackpotId)
        {
            return MaxJackpotId - jackpotId;
        }
    }
}
