/*
 * Runs a staged pick bonus in which first-round picks advance a marker along a list of stones, and
 * a later pick settles the final win. Stone prizes arrive as server multiples and are converted
 * into bet amounts. Each server response becomes a sequence of round messages: a pre-jump
 * redirect, one jump message per step, and then either a post-jump message, a redirect into the
 * next round after the last stone, or a jump to the finish on a loss. _currentStoneIndex,
 * _totalWin and _afterJumpState persist across picks. Restore rebuilds them by replaying the saved
 * picks through the same helpers, after InitializeStartMessage has set the multiplier and bet.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Minigame.MiniGamePluginV3;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure.Messaging;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Slots.Common.Plugin;

namespace ZALVETIA.Machines.Minigame
{
    public class MiniGame60 : MiniGamePluginV3.MiniGamePluginV3
    {
        /// <summary>
        /// Stone prizes already converted to bet amounts, indexed by stone. These are read by each
        /// jump to set the running win.
        /// </summary>
        private List<int> _initValues;
        private int _totalWin;
        private string _afterJumpState;
        /// <summary>
        /// Starts at -1 so that the first jump step lands on stone 0. It reaching _initValues.Count
        /// means the last stone has been passed.
        /// </summary>
        private int _currentStoneIndex = -1;
        private int _slotMultiplier;
        private int _slotBet;
        /// <summary>
        /// Set when the final stone is passed, and consumed by OnRoundLoaded to move the engine on
        /// one more round with the current win.
        /// </summary>
        private bool _thirdRoundTransition;

        public MiniGame60(IGameService gameService, MinigameStartParams startParams, SlotsGame game)
            : base(1, 60, gameService, startParams, game)
        {
        }

        protected override void InitializeStartMessage(IRoundMessage initMessage, BonusLevelResponse bonusMessage)
        {
            base.InitializeStartMessage(initMessage, bonusMessage);

            #region Initialize all values
            if (bonusMessage != null)
            {
                // This is the response's own list, so the in-place conversion below also changes
                // bonusMessage.values.
                _initValues = bonusMessage.values;
                // Per-line multiplier that the server folded into every value. Each value is
                // divided by it before the bet is applied.
                _slotMultiplier = (int)(bonusMessage.multiplayer / bonusMessage.winningSet);
                _slotBet = (int)bonusMessage.totalbet;
                for (var i = 0; i < _initValues.Count; i++)
                {
                    _initValues[i] = ConvertServerValue(_initValues[i]);
                }
            }
            #endregion

            if (_initValues != null)
            {
                initMessage.AllValues = _initValues.Cast<object>();
            }
        }

        private int ConvertServerValue(int multipliedValue)
        {
            // The division is integer division and truncates before the bet is applied. For
            // example, with multiplier 5 and bet 2, a value of 47 gives 47/5 = 9, then 9*2 = 18.
            return (int)((multipliedValue / _slotMultiplier) * _slotBet);
        }

        protected override void OnRoundLoaded(object sender, System.EventArgs e)
        {
            base.OnRoundLoaded(sender, e);

            if (_thirdRoundTransition)
            {
                // Cleared so that later round loads do not send the transition again (before it is sent: a round loaded at once
                // raises this again from within ProceedMessage).
                _thirdRoundTransition = false;
                MiniGameEngine.ProceedMessage(
                    new NextRoundMessage(MiniGameEngine.CurrentRoundIndex + 1, new RoundMessage(MessageResult.Success)
                    {
                        TotalWin = _totalWin,
                    }), false
                    );
            }
        }

        protected override IEnumerable<IMessageCore> ConvertResponseToMessage(BonusLevelResponse response, int localSelection)
        {
            // Round 1 is the stone walk. Any other round index is treated as the single-pick round
            // that ends the game.
            if (MiniGameEngine.CurrentRoundIndex == 1) // first round of minigame
            {
                var preJumpMsg = GetPreJumpMessage(response.values, response.userSelection);
                yield return preJumpMsg;

                if (BonusGameState != BonusState.Lose) // skip win animation for LOSS
                {
                    // Find desired stone
                    var chiefAdvance = response.values[response.userSelection];
                    for (int i = 0; i < chiefAdvance; i++)
                    {
                        _currentStoneIndex++;
                        yield return GetChiefJumpMessage();

                        // reaching last stone redirect to third round
                        if (_initValues != null && _currentStoneIndex == _initValues.Count)
                        {
                            yield return new RoundMessage(MessageResult.Success)
                            {
                                Result = MessageResult.RoundRedirect
                            };
                            // Set before the NextRoundMessage is handed on: the round it opens may load before the
                            // caller asks for the next item.
                            _thirdRoundTransition = true;
                            yield return new NextRoundMessage(MiniGameEngine.CurrentRoundIndex + 1, new RoundMessage(MessageResult.Success));
                            yield break;
                        }
                    }

                    // This is reached only when the walk stops on a stone. It repeats the pre-jump
                    // state and adds the resting pose from the last jump.
                    yield return GetPostJumpMessage(preJumpMsg);
                }
                else // LOSS
                {
                    yield return new RoundMessage(MessageResult.Skip); // Skip animations that were Won on previous round
                    yield return new NextRoundMessage(MiniGameEngine.LastRoundIndex, GetFinishMessage(response));
                }
            }
            else // second round of the minigame
            {
                yield return GetRound2Message(response);
                yield return new NextRoundMessage(MiniGameEngine.LastRoundIndex,
                       GetFinishMessage(response));
            }
        }

        protected override IRoundMessage GetFinishMessage(BonusLevelResponse response, string formula = null)
        {
            IRoundMessage message;
            // Finishing from round 1 can only come from a loss, so the formula uses the multiplier
            // alone. A later round adds the picked value to the formula.
            if (MiniGameEngine.CurrentRoundIndex == 1)
            {
                message = base.GetFinishMessage(response, BonusHelper.GetFinishFormula(response.totalWin, _slotMultiplier));
                message.SetValue("resultState", "lose");
            }
            else
            {
                var selectionResult = response.values[response.userSelection];
                message = base.GetFinishMessage(response, BonusHelper.GetFinishFormula(response.totalWin, _slotMultiplier, selectionResult));
                message.SetValue("resultState", "win");
            }

            return message;
        }

        private RoundMessage GetRound2Message(BonusLevelResponse response)
        {
            var msg = new RoundMessage(MessageResult.Success);
            var unselectedIndexes = new List<int>();
            // Collects every index except the picked one, so the client can reveal the values that
            // were not chosen.
            for (int i = 0; i < response.values.Count; i++)
            {
                if (i != response.userSelection)
                {
                    unselectedIndexes.Add(i);
                }
            }

            // Only the amount is converted to bet units. AllValues and SelectedValue go out
            // exactly as the server sent them.
            msg.TotalWin = ConvertServerValue((int)response.amount);
            msg.AllValues = response.values.Cast<object>();
            msg.SelectedValue = response.values[response.userSelection];
            msg.SetValue("selectedIndex", response.userSelection);
            msg.SetValue("unselectedIndexes", unselectedIndexes);
            return msg;
        }

        private RoundMessage GetPreJumpMessage(List<int> values, int userSelection)
        {
            var msg = new RoundMessage(MessageResult.Success) { Result = MessageResult.Redirect };
            var unselectedIndexes = new List<object>();
            var unselectedTextStates = new List<object>();

            for (int i = 0; i < values.Count; i++)
            {
                if (i != userSelection)
                {
                    unselectedIndexes.Add(i);
                    // Zero-valued unpicked stones get the dimmed collect text, and any other value
                    // gets the dimmed win text.
                    unselectedTextStates.Add(values[i] == 0 ? "text_collectDim" : "text_winDim");
                }
            }

            msg.AllValues = values.Cast<object>();
            msg.SetValue("selectedIndex", userSelection);
            // Both the picked state and its text follow BonusGameState, which must already reflect
            // this response.
            msg.SetValue("selectedState", BonusGameState == BonusState.Lose ? "lose" : "win");
            msg.SetValue("selectedTextState", BonusGameState == BonusState.Lose ? "text_collect" : "text_win");
            msg.SetValue("unselectedIndexes", unselectedIndexes);
            msg.SetValue("unselectedTextStates", unselectedTextStates);

            return msg;
        }

        private RoundMessage GetPostJumpMessage(RoundMessage preJump, bool activateButtons = true)
        {
            var msg = new RoundMessage(MessageResult.RedirectEnded);
            msg.InitFromRoundMessage(preJump);
            // Holds whatever GetJumpState last set, which is null if no jump has happened yet.
            msg.SetValue("afterJumpState", _afterJumpState);
            // Restore passes false for all but the last replayed level, so only the final level
            // accepts input.
            msg.SetValue("Touchable", activateButtons);

            return msg;
        }

        private RoundMessage GetChiefJumpMessage()
        {
            var msg = new RoundMessage(MessageResult.Success) { Result = MessageResult.Success };
            // Reports stones 1-based for the client: index 2 is sent as stoneIndex 3 with
            // prevStoneIndex 2.
            var newStonePosition = _currentStoneIndex + 1;
            msg.SetValue("stoneIndex", newStonePosition);
            msg.SetValue("prevStoneIndex", newStonePosition - 1);
            // GetJumpState also sets _afterJumpState, which the post-jump message relies on later.
            msg.SetValue("jumpState", GetJumpState(_currentStoneIndex));

            // When the index has gone one past the list, the previous stone's prize is kept as the
            // win.
            if (_initValues != null && _initValues.Count > _currentStoneIndex)
            {
                _totalWin = _initValues[_currentStoneIndex];
            }
            msg.TotalWin = _totalWin;

            return msg;
        }

        private string GetJumpState(int stone)
        {
            // For stones 5 to 13 the resting pose is stay_right. Stone 6 gives jump_forward, stone
            // 10 gives jump_right, and stone 2 or stone 14 gives jump_left with stay_left.
            _afterJumpState = "stay_right";
            if (stone == 5 || stone == 6)
            {
                return "jump_forward";
            }
            if (stone >= 7 && stone <= 13)
            {
                return "jump_right";
            }
            _afterJumpState = "stay_left";
            return "jump_left";
        }

        protected override INextRoundMessage CreateRestoreMessages(BonusLevelResponse bonusMessage)
        {
            var firstRoundMsg = new RoundMessage(MessageResult.Success);
            // This runs first so that _initValues, the multiplier and the bet are ready before any
            // value is converted or any jump is replayed.
            InitializeStartMessage(firstRoundMsg, bonusMessage);
            var savedDataByLevels = bonusMessage.savedDataByLevels;
            // Any choice that is not an int is dropped, which can shift later choices against
            // their levels.
            var userChoices = bonusMessage.userChoices?.OfType<int>().ToList();

            if (savedDataByLevels != null && userChoices != null)
            {
                if (IsRestoredFirstStage(savedDataByLevels, userChoices))
                {
                    // Replays each saved level through the live helpers, so _currentStoneIndex,
                    // _totalWin and _afterJumpState end up as they were before the game was
                    // interrupted.
                    for (var i = 0; i < savedDataByLevels.Count && i < userChoices.Count; i++)
                    {
                        var values = savedDataByLevels[i].OfType<int>().ToList();
                        var preJump = GetPreJumpMessage(values, userChoices[i]);
                        RestoreMessages.Add(preJump);
                        var advance = values[userChoices[i]];
                        for (var j = 0; j < advance; j++)
                        {
                            _currentStoneIndex++;
                            RestoreMessages.Add(GetChiefJumpMessage());
                        }
                        var lastJump = i == savedDataByLevels.Count - 1;
                        RestoreMessages.Add(GetPostJumpMessage(preJump, lastJump));
                    }
                    return new NextRoundMessage(1, firstRoundMsg);
                }

                // The walk had already passed the last stone, so the stored bonus sum becomes the
                // win. Restore queues round 3 and reopens the game at round 2.
                _totalWin = ConvertServerValue((int)bonusMessage.bonusWinSum);
                firstRoundMsg.TotalWin = _totalWin;
                RestoreMessages.Add(new NextRoundMessage(3, firstRoundMsg));
                return new NextRoundMessage(2, new RoundMessage(MessageResult.Success));
            }
            // Reached when either saved levels or choices are missing, and nothing is restored.
            return null;
        }

        private bool IsRestoredFirstStage(List<List<int>> stages, List<int> userChoices)
        {
            // Sums the advances from every level that has a choice. For example, picks worth 3 and
            // 4 total 7.
            var chiefStonesIndex = 0;
            for (var i = 0; i < stages.Count; i++)
            {
                if (i < userChoices.Count)
                {
                    chiefStonesIndex += stages[i][userChoices[i]];
                }
            }
            // Starting from -1, the index reaches Count only after Count+1 steps, so a total of
            // Count or less means the walk is still on the stones. A null stone list counts as
            // past the walk.
            return _initValues != null && chiefStonesIndex <= _initValues.Count;
        }

        protected override void OnUserSelection(object sender, SelectionEventArgs e)
        {
            // At round 0 the pick is not sent to the server. An empty success message is processed
            // and then used to open round 1.
            if (MiniGameEngine.CurrentRoundIndex == 0)
            {
                var round2Msg = new RoundMessage(MessageResult.Success);
                MiniGameEngine.ProceedMessage(round2Msg, false);
                MiniGameEngine.ProceedMessage(new NextRoundMessage(1, round2Msg), false);
            }
            else
            {
                base.OnUserSelection(sender, e);
            }
        }
    }
}
