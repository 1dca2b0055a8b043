/*
 * Runs a multi-round pick game in which round 0 is a single pick whose icon sets the number of
 * picks, and each later round spends picks until a zero value or a value equal to the first entry
 * of the response's values ends it. Live responses go through ConvertResponseToMessage and saved
 * state goes through CreateRestoreMessages. Both build the same message shapes from shared
 * helpers, and both change _picks through IsKeyFounded, so picks must be processed in the order
 * they were made. _isSafeFound is set on a match and later decides the finish message's state.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Minigame.MiniGamePluginV3;
using ZALVETIA.Machines.Shared;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure.Configuration;
using MinigameEngine.Infrastructure.Messaging;
using Evtero;
using Evtero.Xml;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Slots.Common.Plugin;

namespace ZALVETIA.Machines.Minigame
{
    public class MiniGame50 : MiniGamePluginV3.MiniGamePluginV3
    {
        /// <summary>
        /// Remaining picks: set from the round 0 icon or restored from failsCount, then lowered by
        /// one for each nonzero pick inside IsKeyFounded.
        /// </summary>
        private int _picks;
        /// <summary>
        /// Set by the first pick that matches values[0] and never cleared here; GetFinishMessage
        /// turns it into "win" or "lose".
        /// </summary>
        private bool _isSafeFound;


        public MiniGame50(IGameService gameService, MinigameStartParams startParams, SlotsGame game)
            : base(1, 50, gameService, startParams, game) { }


        protected override void FixConfig(MiniGameConfiguration config)
        {
            // ElementAt is zero-based, so rounds at indices 1, 2 and 3 each get the node at
            // linkedState 1; GetCorrectAction runs once per call, so no node instance is shared.
            AddElement(config.Rounds.ElementAt(1).ExecuteSection, GetCorrectAction(), 1);
            AddElement(config.Rounds.ElementAt(2).ExecuteSection, GetCorrectAction(), 1);
            AddElement(config.Rounds.ElementAt(3).ExecuteSection, GetCorrectAction(), 1);
        }

        /// <summary>
        /// Builds a paralleldata wrapper around one EmptyAction with a duration of 500.
        /// </summary>
        private XmlNode GetCorrectAction()
        {
            var data = new XmlNode("data");
            data.AddAtrribute("type", "EmptyAction");
            data.AddAtrribute("duration", "500");

            var parallelData = new XmlNode("paralleldata");
            parallelData.InsertChild(data);
            return parallelData;
        }

        protected override INextRoundMessage CreateRestoreMessages(BonusLevelResponse bonusMessage)
        {
            // The saved level is one ahead unless the flag says the user already chose in the new
            // level, so bonusLevel 2 without the flag restores round 1.
            var currentRound = (int)bonusMessage.bonusLevel;
            if (!bonusMessage.GetAdditionalValue<bool>("USER_CHOISE_IN_NEW_LEWEL", false))
            {
                currentRound--;
            }
            // Round 0 keeps its own saved choices and icons, while later rounds use the response's
            // userChoices and icons.
            var needUserAnswers = currentRound==0?bonusMessage.GetAdditionalValueList<int>("RESTORE_CHOISES") :  bonusMessage.userChoices.Cast<int>().ToList()  ;
            var toUserValues = currentRound == 0 ? bonusMessage.GetAdditionalValueList<int>("RESTORE_ICONS").Select(x => (long)x).ToList() : bonusMessage.icons; 
            // When the counts match, icon i belongs to choice i; otherwise the icons form a full
            // board indexed by the choice value.
            var enoughInfos = needUserAnswers.Count == toUserValues.Count;
            // Starts below amount by the win of the replayed choices, so the replay loop can add
            // each selected value back onto the total.
            var total = (long)bonusMessage.amount - BonusHelper.GetTotalWinByUserChoices(needUserAnswers, toUserValues.Select(x=>(int)x).ToList());
            // For later rounds, picks are rebuilt as failsCount plus the replayed choices, because
            // the loop takes one off per nonzero pick.
            _picks = bonusMessage.failsCount;
            if (currentRound != 0)
            {
                _picks += needUserAnswers.Count;
            }

            // Collects zero-valued picks using the same mapping as the loop; IsKeyFounded does not
            // lower _picks for a zero pick, so a single one is removed here, however many zeros
            // there are.
            var fi = needUserAnswers.Select((x, i) => enoughInfos ? toUserValues[i] : toUserValues[x]).Where(x=>x==0);
            var firstFail = fi.Any();
            var needdropempty = firstFail;
            if (needdropempty)
            {
                _picks--;
            }
            // Built before the replay loop, so it carries the starting total and pick count rather
            // than the values after replay.
            var lastMessage = new RoundMessage(MessageResult.Info)
                {
                    TotalWin = total,
                    Picks = _picks,
                    SelectionArgs = new SelectionEventArgs(needUserAnswers)
                };
            if (currentRound == 0)
            {
                // Round 0 holds exactly one pick, so the restore reveals the board around the
                // first choice and then moves to round 1.
                var selection = needUserAnswers[0];
                RestoreMessages.Add(GetLastRoundMessage(toUserValues, selection, false));
                var nextNessage = CreateSimpleMessage(0, _picks, selection);
                RestoreMessages.Add(new NextRoundMessage(currentRound+1, nextNessage));
            }
            else
            {
                RestoreMessages.Add(new RoundMessage(MessageResult.Info) { Result = MessageResult.Waiting });
                for (var i = 0; i < needUserAnswers.Count; i++)
                {
                    var from = needUserAnswers[i];
                    var selected = enoughInfos ? toUserValues[i] : toUserValues[from];
                    total+= selected;
                    // On a zero value this stops and clears the message queue; otherwise it lowers
                    // _picks, so later messages in this restore see the smaller count.
                    var fail = IsKeyFounded(selected, bonusMessage.values);
                    var roundMessage = CreateSimpleMessage(total,_picks, from);
                    roundMessage.SetPicksManually = true;
                    RestoreMessages.Add(roundMessage);
                    RestoreMessages.Add(GetRoundMessage(total, _picks, (int) selected, from, fail));
                    // Round 3 never gets a round transition here, even when the key is found.
                    if (fail && currentRound != 3)
                    {
                        RestoreMessages.Add(GetLastRoundMessage(toUserValues, from, true));
                        var restoreNessage = CreateMessage(total, _picks, currentRound);
                        RestoreMessages.Add(new NextRoundMessage(currentRound + 1, restoreNessage));
                    }
                }
            }

            return new NextRoundMessage(currentRound, lastMessage);
        }

        protected override IEnumerable<IMessageCore> ConvertResponseToMessage(BonusLevelResponse response, int localSelection)
        {
            if (MiniGameEngine.CurrentRoundIndex == 0)
            {
                // The icon under the selection becomes the pick count, so an icon of 4 gives 4
                // picks for the next round.
                _picks = (int)response.icons[response.userSelection];
                var initLast = GetLastRoundMessage(response.icons, response.userSelection, false);
                yield return initLast;
                var nextNessage = CreateMessage(0, _picks, MiniGameEngine.CurrentRoundIndex);
                yield return new NextRoundMessage(MiniGameEngine.CurrentRoundIndex + 1, nextNessage);
            }
            else
            {
                // The response amount already includes this pick, so the total is taken as given
                // and not summed here.
                var totalWin = (int)response.amount;
                var selected = (int)response.levelAmount;
                var keyFounded = IsKeyFounded(selected, response.values);
                yield return CreateSimpleMessage(totalWin,_picks, response.userSelection);
                yield return GetRoundMessage(totalWin, _picks, selected, response.userSelection, keyFounded);
                // && binds tighter than ||, so the board is revealed when the key is found outside
                // round 3, or whenever the bonus is completed.
                if (keyFounded && MiniGameEngine.CurrentRoundIndex != 3 || BonusGameState == BonusState.Completed)
                {
                    yield return GetLastRoundMessage(response.icons, response.userSelection, keyFounded);
                    // A completed bonus jumps to round index 4 with the finish message; otherwise
                    // play moves to the next round.
                    var currentRoundIndex = BonusGameState == BonusState.Completed ? 4 : MiniGameEngine.CurrentRoundIndex + 1;
                    var finish = BonusGameState == BonusState.Completed
                        ? GetFinishMessage(response, _isSafeFound)
                        : CreateMessage(totalWin, _picks, MiniGameEngine.CurrentRoundIndex);
                    var next = new NextRoundMessage(currentRoundIndex, finish);
                    yield return next;

                }
            }
        }

        /// <summary>
        /// Adds the key result to the base message: Win when found, Lose otherwise, with
        /// DefaultPosition set off the board at (-100, -100).
        /// </summary>
        protected IRoundMessage GetRoundMessage(long totalWin, int picks, int selectedValue, int selectionIndex, bool keyFounded)
        {
            var message = base.GetRoundMessage(totalWin,picks,selectedValue,selectionIndex);
            message.Result = keyFounded ? MessageResult.Win : MessageResult.Lose;
            message.SetValue("DefaultPosition", new Vector2D(-100, -100));
            return message;
        }

        private IRoundMessage GetFinishMessage(BonusLevelResponse response, bool isSafeFound)
        {
            // The (string)null cast selects the base overload, and the fixed arguments give
            // TransitionState "show" and BgSound "empty".
            var message = GetFinishMessage(response, (string)null);
            message.SetValue("State", isSafeFound ? "win" : "lose");
            SetFinishTransition(message,true,0);
            return message;
        }


        /// <summary>
        /// Returns true for a zero value or for a match with values[0]. A zero value leaves _picks
        /// unchanged, and null or empty values never match.
        /// </summary>
        private bool IsKeyFounded(long selected, IReadOnlyList<int> values)
        {
            if (selected == 0)
            {
                StopMessagesQueue(true);
                ClearMessagesQuery();
                return true;
            }

            _picks--;
            if (values != null && values.Any() && values[0] == selected)
            {
                _isSafeFound = true;
                return true;
            }
            return false;
        }

        private IRoundMessage CreateMessage(long totalwin, int picks, int roundIndex)
        {
            var message = new RoundMessage(MessageResult.Info)
            {
                TotalWin = totalwin,
                Picks = picks
            };
            SetPickText(message,picks);
            // When the game is not over, the background sound follows the round: roundIndex 1
            // gives "mg2".
            SetFinishTransition(message, BonusGameState == BonusState.Completed, roundIndex);
            return message;
        }

        /// <summary>
        /// Unlike CreateMessage, sets no transition or sound and carries the selection, so it only
        /// updates the pick display.
        /// </summary>
        private IRoundMessage CreateSimpleMessage(long totalwin, int picks, int selection)
        {
            var message = new RoundMessage(MessageResult.Info)
            {
                TotalWin = totalwin,
                Picks = picks,
                SelectionArgs = GetSelectionArgs(selection)
            };
            SetPickText(message, picks);
            return message;
        }

        private IRoundMessage GetLastRoundMessage(IReadOnlyList<long> values, int selection, bool keyFound)
        {
            // Marks which cells get "dim_key": for [2,5,3] with no key found, the maximum 5 is
            // marked; for [4,0,7], or whenever keyFound is true, cells equal to 0 are marked.
            var criteriaValue = 0L;
            if (!keyFound && !values.Contains(0))
            {
                criteriaValue = values.Max();
            }
            var message = new RoundMessage(MessageResult.Info)
            {
                Result = MessageResult.SlotResult,
                AllValues = values.Cast<object>(),
                States = values.Select(x => x == criteriaValue ? "dim_key" : "dim"),
                SelectionArgs = GetSelectionArgs(selection)
            };

            message.SetValue("FinishCanonState", BonusGameState == BonusState.Completed ? "static" : "bridge");
            return message;
        }

        private void SetPickText(IRoundMessage message, int numberOfPicks)
        {
            // Counts of 1 or less, including 0, all use "one_pick".
            message.SetValue("PickText", numberOfPicks <= 1 ? "one_pick" : "many_picks");
        }

        private void SetFinishTransition(IRoundMessage message, bool isGameEnded, int roundIndex)
        {
            message.SetValue("TransitionState", isGameEnded ? "show" : "hide");
            var bgSound = $"mg{roundIndex + 1}";
            message.SetValue("BgSound", isGameEnded ? "empty" : bgSound);

        }

        private void AddElement(XmlNode section, XmlNode element,  int stateIndex)
        {
                // Inserts at a position equal to the number of all child elements of the section,
                // inside the linkedState at stateIndex; ElementAt throws if there are too few
                // linkedState elements.
                section.Elements("linkedState").ElementAt(stateIndex).InsertChild(element, (uint) section.Elements().Count());
        }

    }
}
