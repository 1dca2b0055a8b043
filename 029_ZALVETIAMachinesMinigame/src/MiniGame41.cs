/*
 * Builds the ordered messages for a bonus game of up to five rounds, both for live server
 * responses and for restoring a round in progress. In each round the chosen icon's value is capped
 * at ten and classed as a gutter (zero), a strike (ten) or a plain win. GetRoundMessages turns
 * that class into a ball-roll message, then a loss popup, a doubled multiplier plus a win, or a
 * plain win. It then adds an AddWin message with every icon's state and, unless the game ended, a
 * message for the next round. All of these paths share _multiplierValues and _roundIndex. A strike
 * changes the multiplier list in place, so every later Init publishes the doubled value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure.Messaging;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Slots.Common.Plugin;
using MiniGameResult = MinigameEngine.Infrastructure.Messaging.MessageResult;

namespace ZALVETIA.Machines.Minigame
{
    public class MiniGame41: MiniGamePluginV3.MiniGamePluginV3
    {
        /// <summary>
        /// Acts as the cap for icon values and as the strike threshold. It is also cast to
        /// MiniGameResult to set the result code of the init and next-round messages.
        /// </summary>
        private const int SkittlesCount = 10;
        /// <summary>
        /// Factor applied in place to the current round's entry in _multiplierValues when a strike
        /// happens.
        /// </summary>
        private const int StrikeMultiplier = 2;

        /// <summary>
        /// Holds one multiplier per round, indexed by round minus one, as taken from the response
        /// values. It stays null until a start with a bonus message or a restore sets it.
        /// </summary>
        private List<int> _multiplierValues;
        /// <summary>
        /// One-based round number, which the restore path replaces with the response's bonusLevel.
        /// </summary>
        private int _roundIndex;

        public MiniGame41(IGameService gameService, MinigameStartParams startParams, Slots.Common.SlotsGame game)
            : base(1, 41, gameService, startParams, game)
        {
            _roundIndex = 1;
        }

        #region [Protected implementation]
        /// <summary>
        /// When bonusMessage is null, as in OnUserSelection, the existing list is kept. Init then
        /// indexes that list, so it must already hold at least _roundIndex entries.
        /// </summary>
        protected override void InitializeStartMessage(IRoundMessage initMessage, BonusLevelResponse bonusMessage)
        {
            if (null != bonusMessage)
            {
                _multiplierValues = bonusMessage.values;
            }

            Init(initMessage, _multiplierValues, _roundIndex);
        }

        /// <summary>
        /// Rebuilds the current round from stored data: a ShowState copy of the init message, then
        /// the same sequence a live response would yield. The init message itself becomes the
        /// returned next-round message.
        /// </summary>
        protected override INextRoundMessage CreateRestoreMessages(BonusLevelResponse bonusMessage)
        {
            var initRoundMessage = new RoundMessage(MiniGameResult.Init);

            _roundIndex = (int)bonusMessage.bonusLevel;
            _multiplierValues = bonusMessage.values;

            // Init gets a copy of the list, so a strike replayed below does not change the
            // multipliers stored on this init message.
            Init(initRoundMessage, new List<int>(_multiplierValues), _roundIndex);

            // Only the first stored choice is used, as the index into the icon list.
            var userSelection = bonusMessage.GetAdditionalValueList<int>("RESTORE_CHOISES")[0];
            var icons = bonusMessage.GetAdditionalValueList<int>("RESTORE_ICONS").Select(x => (long)x).ToList();
            var totalWin = (int)bonusMessage.amount;
            var roundWin = (int)bonusMessage.levelAmount;
            var skittlesCount = GetSkittlesCount((int)icons[userSelection]);
            // The ShowState message is added before the replayed round messages, so the restored
            // view starts from the round's initial layout.
            var initStateMessage = new RoundMessage(MiniGameResult.ShowState);
            initStateMessage.InitFromRoundMessage(initRoundMessage);
            RestoreMessages.Add(initStateMessage);

            foreach (var message in GetRoundMessages(userSelection, _roundIndex, skittlesCount, totalWin,
                roundWin, icons))
            {
                RestoreMessages.Add(message);
            }

            SetRoundRestoreIndex(initRoundMessage, _roundIndex);
            // Shows the total as it stood before this round's win. For example, a total of 500
            // with a round win of 120 gives 380.
            initRoundMessage.TotalWin = totalWin - roundWin;
            initRoundMessage.Result = (MiniGameResult) SkittlesCount;

            return new NextRoundMessage(_roundIndex, initRoundMessage){ PlayStartAnimation = false}; 
        }

        /// <summary>
        /// Handles a live response using the engine's current round index rather than _roundIndex.
        /// </summary>
        protected override IEnumerable<IMessageCore> ConvertResponseToMessage(BonusLevelResponse response,
            int localSelection)
        {
            var totalWin = (int)response.amount;
            var roundWin = (int)response.levelAmount;
            var skittlesCount = GetSkittlesCount((int) response.icons[response.userSelection]);
            var userSelection = response.userSelection;
            foreach (var message in GetRoundMessages(userSelection, MiniGameEngine.CurrentRoundIndex, skittlesCount, totalWin,
                roundWin, response.icons))
            {
                yield return message;
            }

            // Once the bonus state is Finish, a move to round 6, one past the last round, is
            // appended with the finish message.
            if (BonusState.Finish == BonusGameState)
            {
                yield return new NextRoundMessage(6,
                    GetFinishMessage(response));
            }
        }

        protected override IRoundMessage GetFinishMessage(BonusLevelResponse response, string formula = null)
        {
            var message = base.GetFinishMessage(response, formula);
            // SetSoundState writes "empty" here when the game has finished, and "level_-1"
            // otherwise.
            SetSoundState(message, -1);

            return message;
        }

        protected override void OnUserSelection(object sender, SelectionEventArgs e)
        {
            // A round index of zero means the game has not started. The first selection sends an
            // Init message, fills it with multipliers, and then moves the engine to round 1
            // instead of passing the selection on.
            if (0 == MiniGameEngine.CurrentRoundIndex)
            {
                var initRoundMessage = new RoundMessage(MiniGameResult.Init);
                MiniGameEngine.ProceedMessage(initRoundMessage, false);

                InitializeStartMessage(initRoundMessage, null);
                MiniGameEngine.ProceedMessage(new NextRoundMessage(1, initRoundMessage), false);
            }
            else
            {
                base.OnUserSelection(sender, e);
            }
        }
        #endregion

        #region [Messages]
        /// <summary>
        /// Yields four or five messages, depending on the outcome and round number. These are the
        /// ball roll, the outcome messages (one or two), the AddWin with every icon's state, and,
        /// when play continues, the next round.
        /// </summary>
        private IEnumerable<IMessageCore> GetRoundMessages(int userSelection, int roundIndex,
            int skittlesCount, int totalWin, int levelAmount, IList<long> icons)
        {
            // Gutter and strike cannot both hold, because a gutter needs a count of zero and a
            // strike needs ten or more.
            var isGutter = IsGutter(skittlesCount);
            var isStrike = IsStrike(skittlesCount);

            IRoundMessage message = new RoundMessage(MiniGameResult.Init)
            {
                Result = MiniGameResult.Init,
                SelectionArgs = GetSelectionArgs(userSelection)
            };
            SetRoundBallMove(message, isGutter);
            SetRoundSkittlesCount(message, skittlesCount);
            SetRoundBoomState(message, isGutter);
            SetRoundInstructionState(message, skittlesCount);
            SetRoundBallSound(message, skittlesCount);

            yield return message;

            if (isGutter)
            {
                yield return GetLooseRoundMessage();
            }
            else if (isStrike)
            {
                // On a strike, the doubled multiplier message comes before the win.
                yield return GetBigWinRoundMessage(roundIndex);
                yield return GetWinRoundMessage(userSelection, totalWin, levelAmount, skittlesCount);
            }
            else
            {
                yield return GetWinRoundMessage(userSelection, totalWin, levelAmount, skittlesCount);
            }

            message = GetFinishMessage(totalWin);
            SetRoundFinishStates(message, icons, isGutter);

            yield return message;

            // Play ends after round 5 or on a gutter. For example, round 3 with 7 skittles yields
            // a move to round 4.
            if (roundIndex < 5 && !isGutter)
            {
                yield return GetNextRoundMessage(roundIndex + 1, totalWin);
            }
        }

        /// <summary>
        /// Sets the skittle count and total again on the message GetRoundMessage returns, and marks
        /// it as a win.
        /// </summary>
        private IRoundMessage GetWinRoundMessage(int userSelection, int totalWin, int roundWin, int skittlesCount)
        {
            var roundMessage = GetRoundMessage(totalWin, 1, roundWin, userSelection);
            SetRoundSkittlesCount(roundMessage, skittlesCount);
            roundMessage.TotalWin = totalWin;
            roundMessage.Result = MiniGameResult.Win;

            return roundMessage;
        }

        private IRoundMessage GetBigWinRoundMessage(int roundIndex)
        {
            var roundMessage = new RoundMessage(MiniGameResult.Init) { Result = MiniGameResult.DealWin };
            // Doubles the stored entry in place. For example, round 2 with a multiplier of 3
            // becomes 6, and later Init calls publish 6 through MultiplierValues.
            _multiplierValues[roundIndex - 1] *= StrikeMultiplier;
            roundMessage.SetValue("NewMultiplier", _multiplierValues[roundIndex - 1]);
            return roundMessage;
        }

        private IRoundMessage GetLooseRoundMessage()
        {
            var roundMessage = new RoundMessage(MiniGameResult.Init) { Result = MiniGameResult.ShowPopup };

            return roundMessage;
        }

        /// <summary>
        /// This int overload is only used inside GetRoundMessages and builds the AddWin message,
        /// unlike the override above.
        /// </summary>
        private IRoundMessage GetFinishMessage(int totalWin)
        {
            var roundMessage = new RoundMessage(MiniGameResult.Init) { Result = MiniGameResult.AddWin };
            roundMessage.TotalWin = totalWin;
            return roundMessage;
        }

        private INextRoundMessage GetNextRoundMessage(int nextRoundIndex, int totalWin)
        {
            var nextRoundMessage = new RoundMessage(MiniGameResult.Init)
            {
                Result = (MiniGameResult)SkittlesCount,
                TotalWin = totalWin
            };
            // Publishes the shared list, including any values a strike has doubled.
            Init(nextRoundMessage, _multiplierValues, nextRoundIndex);
            // The sound level is zero-based, so moving to round 2 sets "level_1".
            SetSoundState(nextRoundMessage, nextRoundIndex - 1);

            return new NextRoundMessage(nextRoundIndex, nextRoundMessage);
        }
        #endregion

        #region [Values]
        /// <summary>
        /// Requires roundIndex to be between 1 and the list's count. Every Init resets Scattering
        /// to the full ten.
        /// </summary>
        private void Init(IRoundMessage initMessage, List<int> multiplierValues, int roundIndex)
        {
            SetRoundMultiplierValue(initMessage, multiplierValues[roundIndex - 1]);
            SetRoundMultipliers(initMessage, multiplierValues);
            SetRoundScatteringCount(initMessage, SkittlesCount);
            SetRoundRestoreIndex(initMessage, roundIndex);
        }

        private void SetSoundState(IRoundMessage message, int roundIndex)
        {
            var state = "empty";
            // A finished game always gets "empty", whatever round index is passed.
            if (BonusGameState != BonusState.Finish)
            {
                state = $"level_{roundIndex}";
            }
            message.SetValue("SoundState", state);
        }

        /// <summary>
        /// Caps the value at ten, so 13 becomes 10. Values below ten, including negative ones, pass
        /// through unchanged.
        /// </summary>
        private int GetSkittlesCount(int value)
        {
            if (value >= SkittlesCount)
            {
                return SkittlesCount;
            }

            return value;
        }

        /// <summary>
        /// Checks for a strike before a gutter, and any other count maps to "x".
        /// </summary>
        private string GetBallState(long count)
        {
            if (IsStrike(count))
            {
                return "strike";
            }

            if (IsGutter(count))
            {
                return "gutter";
            }

            return "x";
        }

        private void SetRoundMultiplierValue(IRoundMessage message, int multiplier)
        {
            message.SetValue("Multiplier", multiplier);
        }

        private void SetRoundMultipliers(IRoundMessage initMessage, List<int> values)
        {
            initMessage.SetValue("MultiplierValues", values);
        }

        /// <summary>
        /// Sets both the numeric count and the matching Scattering sequence.
        /// </summary>
        private void SetRoundSkittlesCount(IRoundMessage message, int count)
        {
            message.SetValue("SkittlesCount", count);
            SetRoundScatteringCount(message, count);
        }

        private static void SetRoundScatteringCount(IRoundMessage message, int count)
        {
            // A count of 4 gives 1, 2, 3, 4, and a count of 0 gives an empty sequence.
            message.SetValue("Scattering", Enumerable.Range(1, count));
        }

        private void SetRoundBoomState(IRoundMessage message, bool isGutter)
        {
            message.SetValue("BoomState", isGutter ? "none" : "boom");
        }

        private void SetRoundInstructionState(IRoundMessage message, int skittlesCount)
        {
            message.SetValue("Instruction", GetBallState(skittlesCount));
        }

        private void SetRoundFinishStates(IRoundMessage message, IList<long> values, bool isGutter)
        {
            // This is a lazy sequence, so it is evaluated again wherever it is enumerated.
            var states = values.Select(GetBallState);

            message.SetValue("OtherStates", states);
            // On a gutter, Hide and HidePopup carry sequences; otherwise they carry the plain
            // strings "hide" and "empty".
            message.SetValue("Hide", isGutter ? (object)states : "hide");
            message.SetValue("HidePopup", isGutter ? (object)Enumerable.Empty<object>() : "empty");
            // Carries the raw icon values, boxed, alongside the mapped states.
            message.OtherValues = values.Cast<object>();
        }

        private void SetRoundRestoreIndex(IRoundMessage message, int roundIndex)
        {
            // Round 1 gives an empty array, and round 3 gives [2].
            var index = roundIndex - 1;
            message.SetValue("RestoreIndex", index > 0 ? new[] {index} : new int[0]);
        }

        private void SetRoundBallMove(IRoundMessage message, bool isGutter)
        {
            message.SetValue("BallMove", isGutter ? "fail" : "win");
        }

        private void SetRoundBallSound(IRoundMessage message, int skittlesCount)
        {
            // The sound is "strike" for ten, "fall" for zero and "win" for anything else.
            var state = "win";
            if (IsStrike(skittlesCount))
            {
                state = "strike";
            }
            else if (IsGutter(skittlesCount))
            {
                state = "fall";
            }

            message.SetValue("BallSound", state);
        }

        private bool IsStrike(long count)
        {
            return count >= SkittlesCount;
        }

        private bool IsGutter(long count)
        {
            return 0 == count;
        }
        #endregion
    }
}
