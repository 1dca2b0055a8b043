/*
 * Runs a two-stage pick bonus. An intro pick sets the number of lives, and an arena stage then
 * counts successful steps and fails until the base class reports the bonus as won. Converter holds
 * the handler for the current stage: it starts as Intro and is swapped to Arena, so live responses
 * and restore replays take the same path. On restore, round 0 replays the intro. Later rounds
 * rebuild the arena start and feed each recorded pick back through Arena to rebuild steps and
 * fails. NextRoundMessage numbers 0, 1 and 2 mark intro, arena and finish.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure.Messaging;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Slots.Common.Plugin;

namespace ZALVETIA.Machines.Minigame
{
    public class MiniGame45 : MiniGamePluginV3.MiniGamePluginV3
    {
        /// <summary>
        /// Stage handler shared by live play and restore; Intro replaces itself with Arena.
        /// </summary>
        private Func<BonusLevelResponse, IEnumerable<IMessageCore>> Converter;
        /// <summary>
        /// Key built from lives and fails, e.g. 3 lives and 1 fail give "hearts_3_1".
        /// </summary>
        private string Hearts => $"hearts_{lives}_{fails}";
        /// <summary>
        /// Step count at which the result becomes a big win; it is also added to lives to give the
        /// arena pick count.
        /// </summary>
        private const int triumph = 9;
        private int lives;
        private int fails;
        private int steps;
        /// <summary>
        /// Groups steps in threes: steps 1 to 3 give 0, 4 to 6 give 1, 7 to 9 give 2; with 0 steps,
        /// -1/3 truncates to 0.
        /// </summary>
        private int ShogunRage => (steps - 1) / 3;
        private bool IsBigWin => steps >= triumph;
        private string WinType => IsBigWin ? "win" : "lose";

        public MiniGame45(IGameService gameService, MinigameStartParams startParams, Slots.Common.SlotsGame game)
            : base(1, 45, gameService, startParams, game)
        {
            Converter = Intro;
        }

        protected override INextRoundMessage CreateRestoreMessages(BonusLevelResponse bonusMessage)
        {
            // Round 0 means play is still at the intro, so the intro messages are replayed into
            // RestoreMessages.
            if (bonusMessage.bonusRound == 0)
            {
                RestoreMessages.AddRange(Converter(bonusMessage));
                return new NextRoundMessage(0, new RoundMessage(MessageResult.init));
            }

            var roundMessage = ReadArenaRestore(bonusMessage);
            return new NextRoundMessage(1, roundMessage);
        }

        protected override IEnumerable<IMessageCore> ConvertResponseToMessage(BonusLevelResponse response, int localSelection)
        {
            return Converter(response);
        }

        private IRoundMessage ReadArenaRestore(BonusLevelResponse restore)
        {
            // The room number, 0 if absent, chooses which FAILS entry becomes the lives count.
            var selection = restore.GetAdditionalValue("NUMBER_OF_ROOM", 0);
            var fails = restore.GetAdditionalValueList<int>("FAILS");
            lives = fails[selection];

            // Must be set before the picks are replayed, so each one goes through Arena.
            Converter = Arena;
            var result = GetStartArenaMessage(restore);

            // Pairs each recorded selection with its recorded value into a one-value response, the
            // shape Arena reads through userSelection and values.
            var roomEnters = restore.icons
                .Zip(restore.additionalIcons, (s, v) => new {Selection = s, Value = v})
                .Select(x => new BonusLevelResponse
                {
                    userSelection = (int) x.Selection,
                    values = new List<int> {(int)x.Value}
                });

            foreach (var roomEnter in roomEnters)
            {
                // AddRange enumerates Arena fully, so steps and fails advance once per recorded
                // pick.
                RestoreMessages.AddRange(Converter(roomEnter));
            }

            return result;

        }

        private IEnumerable<IMessageCore> Intro(BonusLevelResponse response)
        {
            // The value of the chosen icon is the number of lives.
            lives = (int) response.icons[response.userSelection];
            yield return new RoundMessage(MessageResult.init)
            {
                Result = MessageResult.win,
                AllValues = response.icons.Cast<object>(),
                SelectionArgs = GetSelectionArgs(response.userSelection)
            };

            yield return new NextRoundMessage(1, GetStartArenaMessage(response));
            // As this is an iterator, the switch only runs once the caller enumerates past the
            // second message.
            Converter = Arena;
        }

        private IRoundMessage GetStartArenaMessage(BonusLevelResponse response)
        {
            // Both sequences are lazy; StepIndexes is simply 0 to n-1, one index per sorted value.
            var loseIndexes = response.values.OrderBy(x => x);
            var indexes = loseIndexes.Select((x, index) => index);
            // Picks is lives plus 9, e.g. 3 lives give 12 picks.
            var message = new RoundMessage(MessageResult.init)
            {
                Result = MessageResult.start,
                Picks = lives + triumph
            };
            message.SetValue("Lives", lives);
            message.SetValue("StepIndexes", indexes);
            message.SetValue("StepValues", loseIndexes);
            return message;
        }

        private IEnumerable<IMessageCore> Arena(BonusLevelResponse response)
        {
            var message = new RoundMessage(MessageResult.init);
            // A positive first value counts as a step; zero or a negative value counts as a fail.
            if (response.values.First() > 0)
            {
                message.Result = MessageResult.win;
                steps += 1;
            }
            else
            {
                message.Result = MessageResult.lost;
                fails += 1;
            }

            message.SetValue("Hearts", Hearts);
            message.SetValue("Steps", steps);
            message.SetValue("ShogunIndex", ShogunRage);
            message.SelectionArgs = GetSelectionArgs(response.userSelection);
            yield return message;

            // The bonus state comes from the base class. Once it shows a win, queued messages are
            // stopped and cleared before the finish sequence.
            if (BonusGameState == BonusState.Win)
            {
                StopMessagesQueue(true);
                ClearMessagesQuery();

                // Sent only when steps have reached 9.
                if (IsBigWin)
                    yield return new RoundMessage(MessageResult.init)
                    {
                        Result = MessageResult.bigWin,
                    };

                yield return GelLastArenaMessage(response);
                var messageWin = GetFinishMessage(response, null);
                messageWin.SetValue("WinType", WinType);
                yield return new NextRoundMessage(2, messageWin);

            }
        }

        private IRoundMessage GelLastArenaMessage(BonusLevelResponse response)
        {
            // One state per zIcons entry: "win" for a positive value, otherwise "lose".
            var states = response.zIcons.Select(x => x.value > 0 ? "win" : "lose");
            var message = new RoundMessage(MessageResult.init)
            {
                Result = MessageResult.end
            };
            message.SetValue("DimStates", states);
            return message;
        }
    }
}
