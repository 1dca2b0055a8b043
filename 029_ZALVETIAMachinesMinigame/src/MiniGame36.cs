/*
 * Drives a bonus of five pick rounds with 5, 5, 4, 3 and then 1 picks, counting the picks left in
 * _roundPicks for both live and restored picks. When a round before the fifth runs out of picks,
 * it emits a message that dims the unpicked positions and then a next-round message that resets
 * the count. Restoring replays the saved picks through the same builders so the client reaches the
 * saved round. Once the engine reports the bonus finished, a round-6 message carries the finish
 * message and the finish-animation flag.
 */
using ZALVETIA.Machines.Minigame.MiniGamePluginV3;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure.Configuration;
using MinigameEngine.Infrastructure.Messaging;
using Evtero;
using Evtero.Xml;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Slots.Common.Plugin;
using System.Collections.Generic;
using System.Linq;

namespace ZALVETIA.Machines.Minigame
{
    public class MiniGame36 : MiniGamePluginV3.MiniGamePluginV3
    {
        private const string DefaultBgSound = "default_fon";
        private const string NoFadeBgSound = "no_mute";
        private const string MuteBgSound = "mute";

        /// <summary>
        /// Picks left in the current round; the start message or GetNextRoundMessage sets it, and
        /// it is decremented before each round message, so restore and live play share it.
        /// </summary>
        private int _roundPicks;

        public MiniGame36(IGameService gameService, MinigameStartParams startParams, SlotsGame game) : base(1, 36, gameService, startParams, game)
        {
        }

        protected override void FixConfig(MiniGameConfiguration config)
        {
            // Takes the paralleldata node of the first linkedState in the seventh configured round
            // (index 6).
            var stateNode = config.Rounds.ElementAt(6).ExecuteSection
                .Elements("linkedState").First().Element("paralleldata");

            // Without a paralleldata node the configuration stays as it is.
            if (stateNode == null)
            {
                return;
            }

            // Moves the first data child to the end: after the removal the child count equals the
            // last position, so with three children it goes from index 0 to 2.
            var dataNode = stateNode.Elements("data").First();
            stateNode.Remove(dataNode);
            stateNode.InsertChild(dataNode, (uint) stateNode.Elements().Count());
        }

        protected override void InitializeStartMessage(IRoundMessage initMessage, BonusLevelResponse startGameMessage)
        {
            // Matches GetPicksByRound(1), since later picks count down from this value.
            _roundPicks = 5;
            initMessage.Picks = 5;
        }

        protected override INextRoundMessage CreateRestoreMessages(BonusLevelResponse bonusMessage)
        {
            // With this flag set, the restore starts from the round after the saved bonusLevel.
            var restorePicksByOne = bonusMessage.GetAdditionalValue("USER_CHOISE_IN_NEW_LEWEL",false);
            var fantomIndex = bonusMessage.GetAdditionalValue("KEYPOSITION", -1);
            var restoreIcons = bonusMessage.GetAdditionalValueList<int>("RESTORE_CHOISES");
            var restoreValues = bonusMessage.GetAdditionalValueList<int>("RESTORE_ICONS");

            // Equal counts mean one value was saved per pick in pick order; otherwise values are
            // looked up by icon position.
            var wasValuesSavedByPosition = restoreIcons.Count == restoreValues.Count;
            var restoreTotalWin = BonusHelper.GetTotalWinByUserChoices(restoreIcons, restoreValues);

            // Starts below the saved amount so that adding back each replayed value climbs to it:
            // with amount 120, a helper total of 50 and picks worth 20 and 30, the messages show
            // 90 and then 120.
            var currentWin = (int) bonusMessage.amount - restoreTotalWin;
            var nextRoundIndex = (int) bonusMessage.bonusLevel;

            if (restorePicksByOne)
            {
                nextRoundIndex++;
            }

            // Must run before the loop because it sets _roundPicks to the target round's pick
            // count, which the replay counts down.
            var nextRoundMessage = GetNextRoundMessage(nextRoundIndex, currentWin, true);

            for (var i = 0; i < restoreIcons.Count; i++)
            {
                var iconIndex = restoreIcons[i];
                var restoreValue = wasValuesSavedByPosition ? restoreValues[i] : restoreValues[iconIndex];
                var isFantom = fantomIndex == iconIndex;
                currentWin += restoreValue;
                var roundMessage = GetRoundMessage(currentWin, restoreValue, --_roundPicks, iconIndex, isFantom);
                roundMessage.SetPicksManually = true;
                RestoreMessages.Add(roundMessage);

                // A replay that uses up the round's picks also queues the round's closing message
                // and the move to the next round, which resets _roundPicks; in round 3 (4 picks)
                // the fourth pick moves on to round 4 with 3 picks.
                if (_roundPicks == 0)
                {
                    RestoreMessages.Add(GetLastRoundMessage(restoreValues, restoreIcons, fantomIndex, true, nextRoundIndex));
                    RestoreMessages.Add(GetNextRoundMessage(nextRoundIndex + 1, currentWin, false));
                }
            }

            return nextRoundMessage;
        }

        protected override IEnumerable<IMessageCore> ConvertResponseToMessage(BonusLevelResponse response, int localSelection)
        {
            var roundIndex = MiniGameEngine.CurrentRoundIndex;
            var jackPotIndex = -1;
            // The jackpot position comes from the first Icon in zIcons, or stays -1 when there is
            // none, so no selection can match it.
            var jackPotIcon = response.zIcons != null ? response.zIcons.OfType<Icon>().FirstOrDefault() : null;
            
            if (jackPotIcon != null)
            {
                jackPotIndex = jackPotIcon.position;
            }

            var winJackPot = jackPotIndex == response.userSelection;

            yield return GetRoundMessage((int)response.amount, (int)response.levelAmount, --_roundPicks, response.userSelection, winJackPot);

            // Round 5 never queues a transition here; only the finish branch can follow it.
            if (_roundPicks == 0 && roundIndex < 5)
            {
                var selectionInfo = MiniGameEngine.GetSelectionInfo(roundIndex);
                yield return GetLastRoundMessage(response.icons.Select(x => (int) x).ToList(), selectionInfo.AllSelectedIndex, jackPotIndex, true, roundIndex);
                if (BonusGameState != BonusState.Finished)
                {
                    yield return GetNextRoundMessage(roundIndex + 1, (int) response.amount, false);
                }
            }

            if (BonusGameState == BonusState.Finished)
            {
                // The finish animation and the winning FantomFinded state are used only when the
                // bonus ends in round 5; ending in any other round reports lose.
                var playFinishAnimation = roundIndex == 5;
                var finishMessage = GetFinishMessage(response);
                SetFantomState(finishMessage, playFinishAnimation);
                var lastMessage = new NextRoundMessage(6, finishMessage)
                {
                    PlayFinishAnimation = playFinishAnimation
                };

                yield return lastMessage;
            }
        }

        private INextRoundMessage GetNextRoundMessage(int nextRoundIndex, int totalWin, bool isRoundFirst)
        {
            _roundPicks = GetPicksByRound(nextRoundIndex);
            var currentRoundMessage = new RoundMessage(MessageResult.Bonus)
            {
                Picks = _roundPicks, TotalWin = totalWin
            };

            currentRoundMessage.SetValue("StartMusic", GetRoundMusic(nextRoundIndex, isRoundFirst));
            return new NextRoundMessage(nextRoundIndex, currentRoundMessage);
        }

        private IRoundMessage GetLastRoundMessage(IReadOnlyList<int> values, IReadOnlyList<int> selectedIcons,
            int jackPotIndex, bool isRoundFirst, int roundIndex)
        {
            var fantomLastMessage = new RoundMessage(MessageResult.Bonus)
            {
                Result = MessageResult.Final
            };

            var isFinished = BonusGameState == BonusState.Finished;
            var states = new List<string>();
            var mirrorStates = new List<string>();
            var otherValues = new List<object>();

            // Only unpicked positions are listed, in position order. Example: with six values,
            // picks {0, 2} and jackpot 4, positions 1, 3, 4 and 5 get dimmedLose, dimmedLose,
            // dimmedWin and dimmedLose.
            for (var i = 0; i < values.Count; i++)
            {
                if (!selectedIcons.Contains(i))
                {
                    states.Add(i == jackPotIndex ? "dimmedWin" : "dimmedLose");
                    mirrorStates.Add(i == jackPotIndex ? "dimmed_win" : "dimmed_lose");
                    otherValues.Add(values[i]);
                }
            }

            fantomLastMessage.AllValues = otherValues;
            fantomLastMessage.States = states;
            fantomLastMessage.SetValue("MirrorStates", mirrorStates);
            // A finished bonus mutes the background instead of choosing round music.
            fantomLastMessage.SetValue("FinishMusic", isFinished ? MuteBgSound : GetRoundMusic(roundIndex, isRoundFirst));

            return fantomLastMessage;
        }

        private void SetFantomState(IRoundMessage message, bool isFantomFinded)
        {
            var state = isFantomFinded ? "win" : "lose";
            message.SetValue("FantomFinded", state);
        }

        private IRoundMessage GetRoundMessage(int totalWin, int selectedValue, int picks, int selection, bool winJackPot)
        {
            // The base overload takes picks before the selected value, so the arguments are
            // reordered here.
            var roundMessage = GetRoundMessage(totalWin, picks, selectedValue, selection);
            roundMessage.Result = winJackPot
                ? MessageResult.BestChoice
                : MessageResult.Bad;

            return roundMessage;
        }

        private string GetRoundMusic(int roundIndex, bool isRoundFirst)
        {
            // Rounds 1 and 2 always use the default track; later rounds use no_mute only when
            // isRoundFirst is set.
            if (roundIndex <= 2)
            {
                return DefaultBgSound;
            }

            if (!isRoundFirst)
            {
                return DefaultBgSound;
            }

            return NoFadeBgSound;
        }

        private int GetPicksByRound(int roundIndex)
        {
            // Round 5 and any index outside 1–4 get one pick.
            switch (roundIndex)
            {
                case 1:
                case 2:
                    return 5;
                case 3:
                    return 4;
                case 4:
                    return 3;
                default:
                    return 1;
            }
        }
    }
}
