/*
 * Drives a two-stage hockey bonus. In round 1 the player picks an icon whose value sets how many
 * shots round 2 has. In round 2 each server result becomes a shot message showing a goal or a
 * save, followed by a random puck trajectory. Shared state lives in _picks (counted down per
 * shot), _totalWin (used only while restoring) and _winAmounts, which keeps every shot amount so
 * far to decide goal versus save. On restore, either round 1's pick is replayed or every played
 * shot is replayed with a "puck_recovery" start, and _isRecovery marks that mode until the next
 * pick result.
 */
using System;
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
    public class MiniGame56Hockey : MiniGamePluginV3.MiniGamePluginV3
    {
        /// <summary>
        /// Shots left in round 2, set from the picked icon and decremented before each shot message
        /// is built. With icon 3 the first shot shows 2.
        /// </summary>
        private int _picks;
        /// <summary>
        /// Running total built only by AddRecoveryMsg while replaying shots that were already
        /// played.
        /// </summary>
        private int _totalWin;
        /// <summary>
        /// Set while restoring into round 2 and cleared by the first BonusPickResult seen in
        /// OnRoundReady.
        /// </summary>
        private bool _isRecovery;

        /// <summary>
        /// Goal animations: each entry pairs a shot id with the catch ids allowed with it when the
        /// shot scores; GetShotAndCatch picks an entry, then one of its catches.
        /// </summary>
        private readonly List<Tuple<int, List<int>>> _goalCombination = new List<Tuple<int, List<int>>>();
        /// <summary>
        /// Amount of every shot shown by this instance, restored shots included; their average
        /// decides goal or save.
        /// </summary>
        private readonly List<int> _winAmounts = new List<int>();
        /// <summary>
        /// Exclusive upper bound for a random shot id on a save, so saved shots use ids 0 to 4.
        /// </summary>
        private const int CountStateCatches = 5;

        public MiniGame56Hockey(IGameService gameService, MinigameStartParams startParams, SlotsGame game)
            : base(1, 56, gameService, startParams, game)
        {
            _goalCombination.Add(new Tuple<int, List<int>>(0, new List<int> { 1, 2, 3, 4 }));
            _goalCombination.Add(new Tuple<int, List<int>>(1, new List<int> { 2, 3, 4 }));
            _goalCombination.Add(new Tuple<int, List<int>>(2, new List<int> { 4 }));
            _goalCombination.Add(new Tuple<int, List<int>>(4, new List<int> { 1, 2 }));
        }


        protected override INextRoundMessage CreateRestoreMessages(BonusLevelResponse bonusMessage)
        {
            var startRound = new RoundMessage(MessageResult.RoundOpenResult);

            // Index of the icon picked in round 1, 0 by default; that icon's value gives the shot
            // count.
            var userChoise = bonusMessage.GetAdditionalValue("USER_CHOISE_IN_NEW_LEWEL", 0);
            var recoveryIcons = bonusMessage.GetAdditionalValueList<int>("RESTORE_ICONS");

            _picks = recoveryIcons[userChoise];
            startRound.Picks = _picks;
            startRound.TotalWin = 0;

            // A zero amount counts as no shot played yet. The restore opens round 1, and the
            // replayed pick, whose messages end with a switch to round 2, carries play forward.
            if (bonusMessage.amount == 0)
            {
                InitializeStartMessage(startRound, bonusMessage);
                foreach (var message in Round1Messages(bonusMessage, userChoise))
                {
                    RestoreMessages.Add(message);
                }
                return new NextRoundMessage(1, startRound);
            }

            _isRecovery = true;
            // Several played shots arrive as values, one amount each; otherwise amount is taken as
            // the single shot played. Each replay feeds _totalWin and _winAmounts, so goal or save
            // is worked out as in live play.
            if (bonusMessage.values != null)
            {
                foreach (int levelAmount in bonusMessage.values)
                {
                    AddRecoveryMsg(levelAmount);
                }
            }
            else
            {
                AddRecoveryMsg((int)bonusMessage.amount);
            }

            // A trajectory message ends the replay so the puck is placed for the next shot.
            RestoreMessages.Add(PuckRandomMessage());

            return new NextRoundMessage(2, startRound);
        }

        private void AddRecoveryMsg(int levelAmount)
        {
            _totalWin += levelAmount;
            var message = Round2Message(levelAmount, _totalWin, "puck_recovery");
            RestoreMessages.Add(message);
        }

        protected override void OnRoundReady(object sender, RoundReadyEventArgs e)
        {
            var ghm = MiniGameEngine.CurrentRoundIndex;
            switch (ghm)
            {
                case 2:
                    // In round 2 a pick result or a click triggers a new trajectory; the first
                    // branch also leaves recovery mode on the first pick result after a restore.
                    if (_isRecovery && e.RoundContext.Result == MessageResult.BonusPickResult)
                    {
                        _isRecovery = false;
                        MovingPuckAnimation();
                    }
                    else if (e.RoundContext.Result == MessageResult.BonusPickResult ||
                        e.RoundContext.Result == MessageResult.ButtonClicked)
                    {
                        MovingPuckAnimation();
                    }
                    break;
            }
        }

        protected override void OnRoundLoaded(object sender, EventArgs e)
        {
            base.OnRoundLoaded(sender, e);
            // Entering round 2 sends the first trajectory.
            if (MiniGameEngine.CurrentRoundIndex == 2)
            {
                MovingPuckAnimation();
            }
        }

        private void MovingPuckAnimation()
        {
            var puckRandom = PuckRandomMessage();
            MiniGameEngine.ProceedMessage(puckRandom, false);
        }

        private RoundMessage PuckRandomMessage()
        {
            var message = new RoundMessage(MessageResult.BonusPickResult);
            // Random trajectory id from 0 to 5, since Next's upper bound is exclusive.
            message.SetValue("id_trajectory", StaticRandom.Instance.Next(0, 6));
            return message;
        }

        protected override void OnUserSelection(object sender, SelectionEventArgs e)
        {
            var ghm = MiniGameEngine.CurrentRoundIndex;
            switch (ghm)
            {
                // A round 2 selection first sends a state message to the engine, before the base
                // class handles the selection.
                case 2:
                    var puckRandom = new RoundMessage(MessageResult.BonusStateResult);
                    MiniGameEngine.ProceedMessage(puckRandom, true);
                    break;
            }

            base.OnUserSelection(sender, e);
        }

        protected override IEnumerable<IMessageCore> ConvertResponseToMessage(BonusLevelResponse response, int localSelection)
        {
            var ghm = MiniGameEngine.CurrentRoundIndex;
            switch (ghm)
            {
                case 1:
                    // Round 1 indexes the icons with the server's userSelection, not
                    // localSelection.
                    foreach (var message in Round1Messages(response, response.userSelection))
                    {
                        yield return message;
                    }
                    yield break;
                default:
                    // Every later response is one shot: levelAmount is this shot's win and amount
                    // the running total. Once the game is over, a switch to round 3 with the
                    // finish message follows.
                    yield return Round2Message((int)response.levelAmount, (int)response.amount, "puck_mc");
                    if (BonusGameState == BonusState.GameOver)
                    {
                        var finishMessage = GetFinishMessage(response);
                        var finishRound = new NextRoundMessage(3, finishMessage);
                        yield return finishRound;
                    }
                    break;
            }
        }

        private IEnumerable<IMessageCore> Round1Messages(BonusLevelResponse response, int localSelection)
        {
            var roundMessages = new List<IMessageCore>();
            // The picked icon's value is both the shot count for round 2 and the value shown on
            // the clicked button.
            var icon = (int)response.icons[localSelection];
            _picks = icon;
            var totalWin = (int)response.amount;
            var roundMessage = GetRoundMessage(totalWin, _picks, icon, localSelection);
            roundMessage.Result = MessageResult.ButtonClicked;
            roundMessage.AllValues = response.icons.Cast<object>().ToList();
            roundMessages.Add(roundMessage);

            // Opens round 2 with the picked shot count and the total so far.
            var startSecondGame = new RoundMessage(MessageResult.RoundOpenResult)
            {
                Picks = icon,
                TotalWin = totalWin,
            };
            var secondRound = new NextRoundMessage(2, startSecondGame);
            roundMessages.Add(secondRound);

            return roundMessages;
        }

        private IRoundMessage Round2Message(int levelAmount, int totalWin, string startPositionPuck)
        {
            // Adding first makes the first shot always a goal, since the average of one amount is
            // that amount.
            _winAmounts.Add(levelAmount);
            var round = GetRoundMessage(totalWin, --_picks, levelAmount, 0);
            round.SelectionArgs.RestoreDefaults = true;
            // A goal when this shot is at least the integer average of all shots so far. For
            // example, amounts 10 then 30 average 20, so the 30 scores, while 30 then 10 also
            // average 20, so the 10 is saved.
            var win = (_winAmounts.Sum() / _winAmounts.Count) <= levelAmount;
            var shotAndCatch = GetShotAndCatch(win);

            round.Result = MessageResult.ButtonClicked;
            if (win)
            {
                round.SetValue("result_action", "goal");
            }
            else
            {
                // On a save the keeper dives to a random side.
                var res = StaticRandom.Instance.Next(0, 2);
                round.SetValue("result_action", res == 0 ? "save_to_left" : "save_to_right");
            }
            
            round.SetValue("id_shot", shotAndCatch.Item1);
            round.SetValue("id_catch", shotAndCatch.Item2);

            round.SetValue("start_position", startPositionPuck);

            return round;
        }

        private Tuple<int, int> GetShotAndCatch(bool isWin)
        {
            int idShot;
            int idCatch;
            if (isWin)
            {
                // A goal picks a random entry, then one of its listed catches; with shot 0 the
                // catch is one of 1 to 4.
                var randCombination = StaticRandom.Instance.Next(0, _goalCombination.Count);
                idShot = _goalCombination[randCombination].Item1;
                var randCatch = StaticRandom.Instance.Next(0, _goalCombination[randCombination].Item2.Count);
                idCatch = _goalCombination[randCombination].Item2[randCatch];
            }
            else
            {
                // A save reuses the shot id as the catch id, except that shot 0 gets a random
                // catch from 2 to 4. For example, shot 3 gives catch 3.
                idShot = StaticRandom.Instance.Next(0, CountStateCatches);
                idCatch = idShot == 0 ? StaticRandom.Instance.Next(2, 5) : idShot;
            }
            return new Tuple<int, int>(idShot, idCatch);
        }
    }
}
