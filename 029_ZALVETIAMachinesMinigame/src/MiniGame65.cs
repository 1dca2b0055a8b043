/*
 * Runs a four-stage pick bonus. A gate pick sets how many picks the player has, then guard, couple
 * and chest rounds follow, and each stage's enum value doubles as its item count. Server responses
 * enter ConvertResponseToMessage, which updates the shared round, pick and win fields and yields
 * client messages built by the helper methods. GetNextRound advances the stage and resets the
 * unpicked index list, so the round-finish message for the old stage must be built before it runs.
 * CreateRestoreMessages rebuilds the same state from a saved response, and OnRoundLoaded mutes the
 * main sound after the bonus finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Minigame.MiniGamePluginV3;
using ZALVETIA.Machines.Shared;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure.Messaging;
using Evtero.Components;
using Evtero.Ext;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Slots.Common.Plugin;
using RESULT = MinigameEngine.Infrastructure.Messaging.MessageResult;

namespace ZALVETIA.Machines.Minigame
{
    public class MiniGame65 : MiniGamePluginV3.MiniGamePluginV3
    {
        /// <summary>
        /// Each numeric value is the number of selectable items in that round, used with
        /// Enumerable.Range, e.g. SelectGuard gives indexes 0 to 11.
        /// </summary>
        private enum CurrentRound
        {
            Start = 0,
            SelectGate = 3,
            SelectGuard = 12,
            SelectCouple = 9,
            SelectChest = 6,
        }

        /// <summary>
        /// Stays at Start only until the constructor advances it to SelectGate.
        /// </summary>
        private CurrentRound _currentRound;
        /// <summary>
        /// Set from the gate pick's icon value and reduced only by non-zero picks in the later
        /// rounds.
        /// </summary>
        private int _picksLeft;
        /// <summary>
        /// Accumulates across all rounds, not per round.
        /// </summary>
        private int _totalWin;
        /// <summary>
        /// Holds the indexes still unpicked in the current round and is replaced with a fresh range
        /// on every round change.
        /// </summary>
        private List<int> _notSelectedIndexes;

        public MiniGame65(IGameService gameService, MinigameStartParams startParams, Slots.Common.SlotsGame game) : base(1, 65, gameService, startParams, game)
        {
            // Advances from the default Start to SelectGate, which also fills the unpicked list
            // with 0, 1 and 2.
            _currentRound = GetNextRound();
        }

        protected override IEnumerable<IMessageCore> ConvertResponseToMessage(BonusLevelResponse response, int localSelection)
        {
            // This is an iterator, so this removal and every later state change run only as the
            // caller enumerates the yielded messages.
            _notSelectedIndexes.Remove(response.userSelection);

            switch (_currentRound)
            {
                case CurrentRound.SelectGate:
                    yield return GetSelectGateMessage(response);
                    // The round-finish message is built before GetNextRound replaces the list, so
                    // it reports the gate round's unpicked indexes.
                    yield return GetRoundFinishMessage(response);
                    _currentRound = GetNextRound();
                    // The chosen gate's icon value becomes the pick count for the following
                    // rounds, e.g. an icon of 4 gives 4 picks.
                    _picksLeft = (int)response.icons[response.userSelection];
                    var openGateRound = new RoundMessage(RESULT.PLAYER_END_ROUND) {Result = MessageResult.SelectBonusItem};
                    openGateRound.SetValue("picksCount", _picksLeft);
                    openGateRound.SetValue("winAmount", _totalWin);
                    yield return new NextRoundMessage(MiniGameEngine.CurrentRoundIndex + 1, openGateRound);
                    break;
                default:
                    // When icons holds one entry per item, the value is read at the selected
                    // index; otherwise the last icon is taken as the picked value.
                    var selectedValue = (int)(response.icons.Count == (int)_currentRound ? response.icons[response.userSelection] : response.icons.Last());
                    // A zero value is the key: it ends the round without using a pick, while any
                    // points value costs one pick.
                    if (selectedValue != 0)
                    {
                        _picksLeft--;
                    }

                    // GetNextRoundMessage adds the value to the total, so it must run before the
                    // finish or next-round messages read _totalWin.
                    yield return GetNextRoundMessage(response);

                    if (BonusGameState == BonusState.Finished)
                    {
                        yield return GetRoundFinishMessage(response);
                        var message = GetFinishMessage(response);
                        // Reaching the finish while still in the chest round counts as a win;
                        // finishing in any earlier round is a loss.
                        message.SetValue("resultState", _currentRound == CurrentRound.SelectChest ? "win" : "lose");
                        yield return new NextRoundMessage(MiniGameEngine.LastRoundIndex, message);
                    }
                    else if (selectedValue == 0)
                    {
                        yield return GetRoundFinishMessage(response);
                        // Only a key advances the round. A points pick that does not finish the
                        // bonus yields nothing more, and the player keeps picking in the same
                        // round.
                        _currentRound = GetNextRound();
                        var nextRoundMessage = new RoundMessage(RESULT.PLAYER_END_ROUND) {Result = MessageResult.SelectBonusItem};
                        nextRoundMessage.SetValue("picksCount", _picksLeft);
                        nextRoundMessage.SetValue("picksLeftState", _picksLeft < 2 ? "left1" : "default");
                        nextRoundMessage.SetValue("winAmount", _totalWin);
                        yield return new NextRoundMessage(MiniGameEngine.CurrentRoundIndex + 1, nextRoundMessage);
                    }

                    break;
            }

        }

        /// <summary>
        /// Steps Start, then Gate, Guard, Couple and Chest. From SelectChest no case matches, so
        /// the result falls back to Start with an empty unpicked list.
        /// </summary>
        private CurrentRound GetNextRound()
        {
            CurrentRound newValue = CurrentRound.Start;
            switch (_currentRound)
            {
                case CurrentRound.Start:
                    newValue = CurrentRound.SelectGate;
                    break;
                case CurrentRound.SelectGate:
                    newValue = CurrentRound.SelectGuard;
                    break;
                case CurrentRound.SelectGuard:
                    newValue = CurrentRound.SelectCouple;
                    break;
                case CurrentRound.SelectCouple:
                    newValue = CurrentRound.SelectChest;
                    break;
            }

            _notSelectedIndexes = Enumerable.Range(0, (int)newValue).ToList();
            return newValue;
        }

        /// <summary>
        /// Reports the remaining items dimmed, with key_dim for zero values and points_dim for
        /// others.
        /// </summary>
        private IMessageCore GetRoundFinishMessage(BonusLevelResponse response)
        {
            var message = new RoundMessage(RESULT.PLAYER_END_ROUND) {Result = MessageResult.BonusRoundFinish};
            var values = new List<int>();
            var states = new List<string>();
            for (var i = 0; i < _notSelectedIndexes.Count; i++)
            {
                var notSelectedIndex = _notSelectedIndexes[i];
                // Indexes beyond the icons list are skipped, so the values and states lists can be
                // shorter than the index list.
                if (notSelectedIndex < response.icons.Count)
                {
                    values.Add((int)response.icons[notSelectedIndex]);
                    states.Add(response.icons[notSelectedIndex] == 0 ? "key_dim" : "points_dim");
                }
            }

            message.SetValue("selectedIndex", response.userSelection);
            message.SetValue("notSelectedIndexes", _notSelectedIndexes);
            message.SetValue("notSelectedValues", values);
            message.SetValue("notSelectedStates", states);
            return  message;
        }

        private IMessageCore GetSelectGateMessage(BonusLevelResponse response)
        {
            var message = new RoundMessage(RESULT.PLAYER_END_ROUND) { Result = MessageResult.BonusResult };
            message.AllValues = response.icons.Cast<object>();
            message.SetValue("selectedIndex", response.userSelection);
            return message;
        }

        private IMessageCore GetNextRoundMessage(BonusLevelResponse response)
        {
            var message = new RoundMessage(RESULT.PLAYER_END_ROUND) { Result = MessageResult.BonusResult };
            // Uses the same selection rule as ConvertResponseToMessage, so both see the same value
            // for one response.
            var selectedValue = (int)(response.icons.Count == (int)_currentRound ? response.icons[response.userSelection] : response.icons.Last());
            _totalWin += selectedValue;
            message.SetValue("selectedIndex", response.userSelection);
            message.SetValue("selectedValue", selectedValue);
            message.SetValue("selectedState", selectedValue == 0 ? "key" : "points");
            message.SetValue("nextRoundState", selectedValue == 0 ? "open" : "default");
            message.SetValue("notSelectedIndexes", _notSelectedIndexes);
            message.SetValue("picksCount", _picksLeft);
            // picksCount here is already decremented, e.g. 2 picks before a points pick are
            // reported as 1 with left1.
            message.SetValue("picksLeftState", _picksLeft < 2 ? "left1" : "default");
            message.SetValue("winAmount", _totalWin);
            // The items stay touchable after a points pick and are locked once the key is found.
            message.SetValue("touchableState", selectedValue != 0);
            return message;
        }

        /// <summary>
        /// Rebuilds round, pick and win state from a saved response and queues a RestoreSelected
        /// message before returning the message that resumes the saved level.
        /// </summary>
        protected override INextRoundMessage CreateRestoreMessages(BonusLevelResponse bonusMessage)
        {
            var level = (int)bonusMessage.bonusLevel; 
            // Math.Round uses banker's rounding by default, so a saved sum of 12.5 restores as 12.
            _totalWin = (int)Math.Round(bonusMessage.bonusWinSum);
            _picksLeft = bonusMessage.failsCount;
            // Levels 0 to 3 map to the four rounds in order; any other level leaves _currentRound
            // unchanged.
            switch (level)
            {
                case 0:
                    _currentRound = CurrentRound.SelectGate;
                    break;
                case 1:
                    _currentRound = CurrentRound.SelectGuard;
                    break;
                case 2:
                    _currentRound = CurrentRound.SelectCouple;
                    break;
                case 3:
                    _currentRound = CurrentRound.SelectChest;
                    break;
            }

            var selectedIndexes = new List<int>();
            var selectedValues = new List<int>();
            _notSelectedIndexes = Enumerable.Range(0, (int)_currentRound).ToList();
            // Earlier picks are restored only when this flag is true; otherwise both restore lists
            // stay empty.
            if (bonusMessage.GetAdditionalValue<bool>("USER_CHOISE_IN_NEW_LEWEL", false))
            {
                for (var i = 0; i < bonusMessage.userChoices.Count; i++)
                {
                    var userChoice = bonusMessage.userChoices[i];
                    _notSelectedIndexes.Remove(userChoice);
                    selectedIndexes.Add(userChoice);
                }

                for (var i = 0; i < bonusMessage.icons.Count; i++)
                {
                    selectedValues.Add((int)bonusMessage.icons[i]);
                }
            }
            var message = new RoundMessage(RESULT.PLAYER_END_ROUND) { Result = MessageResult.RestoreSelected };
            message.SetValue("selectedIndexes", selectedIndexes);
            message.SetValue("selectedValues", selectedValues);
            RestoreMessages.Add(message);

            var nextRoundMessage = new RoundMessage(RESULT.PLAYER_END_ROUND) { Result = MessageResult.SelectBonusItem };
            nextRoundMessage.SetValue("picksCount", _picksLeft);
            nextRoundMessage.SetValue("picksLeftState", _picksLeft < 2 ? "left1" : "default");
            nextRoundMessage.SetValue("winAmount", _totalWin);
            // The saved level number is used directly as the round index to resume.
            return new NextRoundMessage(level, nextRoundMessage); ;
        }

        protected override void OnRoundLoaded(object sender, EventArgs e)
        {
            base.OnRoundLoaded(sender, e);
            // Once the bonus has finished, the main sound node, if present, is sent a mute event.
            if (BonusGameState == BonusState.Finished)
            {
                var soundMain = Scene.FindById<AbstractNode>("sound_main");
                soundMain?.PostStateMachineEventAsync("mute");
            }
        }
    }
}
