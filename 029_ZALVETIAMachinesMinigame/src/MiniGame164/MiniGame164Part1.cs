/*
 * Drives the first round of a domino pick bonus with fourteen hidden items. Each revealed
 * two-digit value is split into a top digit (value % 10) and a bottom part (value / 10).
 * InitializeStartMessage or CreateRestoreMessages build the opening state and cache the prizes.
 * OnRoundReady finds the animated scene objects and starts a repeating idle timer, which
 * OnUserSelection stops. ConvertResponseToMessage turns each server response into pick, auto-pick,
 * boom and end messages. _notSelectedIndexes is shared by restore, pick handling and the idle
 * animation, so idle hints only land on items that have not been picked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Minigame.MiniGamePluginV3;
using Evtero;
using Evtero.Actions;
using Evtero.Components;
using Evtero.Scene.V2;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Utils;
using Slots.Common.Utils.AnimatePropertyActions;
using ResultMessageType = MinigameEngine.Infrastructure.Messaging.MessageResult;
using MinigameEngine.Infrastructure.Messaging;
using Evtero.Content;
using Evtero.Scene.V3;
using Slots.Common.Machines;
using ZALVETIA.Machines;
using MinigameEngine.Core;
using MinigameEngine.Core.Messaging;
using Slots.Common.Plugin;

namespace ZALVETIA.Machines.Minigame.MiniGame164
{
    public class MiniGame164Part1 : MiniGamePluginV3.MiniGamePluginV3
    {
        private const int FlyingDuration = 500;
        private const int IdleAnimationInterval = 2000;
        private const int PicksCount = 14;
        private const int MaxIdleIterations = 3;

        /// <summary>
        /// Target rotation in degrees for the flying domino and the boom effect, indexed as
        /// [partId][itemId - 1]. There are three rows of three angles, so partId and the item
        /// offset must each be 0 to 2.
        /// </summary>
        private readonly List<List<int>> BonusDominosAngles = new List<List<int>>
        {
            new List<int> { -90, -90, 0 },
            new List<int> { 0, 0, 0 },
            new List<int> { 90, 0, 0 }
        };

        private SceneObject _flyingObject;
        private SceneObject _boomObject;
        /// <summary>
        /// Indexes 0 to 13 that are still unpicked; the list shrinks as picks are restored or made,
        /// and the idle hint is chosen from it.
        /// </summary>
        private List<int> _notSelectedIndexes = Enumerable.Range(0, 14).ToList();
        /// <summary>
        /// Prize for each part, averageBet times the server value. It is appended in
        /// InitializeStartMessage and read by partId when the game ends.
        /// </summary>
        private List<long> _prizes = new List<long>();
        private GameTimer _idleTimer;
        /// <summary>
        /// Counts timer ticks since the last idle hint. _idleAnimationInterval starts at 0, so the
        /// very first tick already fires a hint.
        /// </summary>
        private int _idleStepsCounter;
        private int _idleAnimationInterval;

        private readonly Random _random = new Random();

        public MiniGame164Part1(IGameService gameService, MinigameStartParams startParams, SlotsGame game, int subGameId = 164)
            : base(1, subGameId, gameService, startParams, game)
        {
        }

        private int GetNextIdleAnimationStep()
        {
            // Random.Next(3) yields 0 to 2, so the wait is 1 to 3 ticks, which is 2 to 6 seconds
            // at the 2000 ms interval.
            return _random.Next(MaxIdleIterations) + 1;
        }

        protected override string GetConfigFileName()
        {
            return "bonus/config1.xml";
        }

        public override void Stop()
        {
            base.Stop();
            // Null-conditional because the timer only exists once round 1 has become ready.
            _idleTimer?.Stop();
        }

        protected override void OnRoundReady(object sender, RoundReadyEventArgs e)
        {
            base.OnRoundReady(sender, e);

            // Only round 1 holds these objects; the null check keeps later ready events from
            // looking them up again.
            if (_flyingObject == null && e.RoundIndex == 1)
            {
                // Note: GameComponentExtensions used to migrate code in v2 format to v3: MinigameEngine.CurrentRound.Scene.FindById should be used if code used in other cases
                _flyingObject = MiniGameEngine.CurrentRound.Scene.FindById<SceneObject>("domino_on_table_anim_container");
                _boomObject = MiniGameEngine.CurrentRound.Scene.FindById<SceneObject>("boom_effect_anim");
                if (_idleTimer == null)
                {
                    InitIdleAnimationTimer();
                }
            }
        }

        private void InitIdleAnimationTimer()
        {
            GameComponent machineContainer = MiniGameEngine.CurrentRound.Scene;

            // A repeating timer driven by the game's frame pulse; each elapse counts one idle
            // tick.
            _idleTimer = new GameTimer(IdleAnimationInterval, machineContainer.Game.FramePulse, GameTimer.TimerMode.Repeat);
            _idleTimer.Elapsed += RunIdleAnimation;
            _idleTimer.Start();
        }

        protected override void InitializeStartMessage(IRoundMessage initMessage, BonusLevelResponse bonusMessage)
        {
            base.InitializeStartMessage(initMessage, bonusMessage);

            initMessage.Picks = PicksCount;

            var topValues = new List<string>();
            var bottomValues = new List<string>();
            // Uses the first saved value of each level and splits it by digits: 35 gives top "5"
            // and bottom "3".
            for (int i = 0; i < bonusMessage.savedDataByLevels.Count; i++)
            {
                int bonusValue = bonusMessage.savedDataByLevels[i].First();
                topValues.Add((bonusValue % 10).ToString());
                bottomValues.Add((bonusValue / 10).ToString());
            }
            initMessage.AllValues = topValues.Cast<object>();
            initMessage.OtherValues = bottomValues.Cast<object>();

            var localWinValues = new List<string>();
            for (int i = 0; i < bonusMessage.values.Count; i++)
            {
                // The cast comes before the multiply so the product is computed in long. For
                // example, averageBet 20 and value 15 give 300.
                long prize = (long)bonusMessage.averageBet * bonusMessage.values[i];
                _prizes.Add(prize);
                localWinValues.Add(prize.ToShortenedString(4, 1, "#.#"));
            }
            initMessage.SetValue("Prizes", localWinValues.Cast<object>());
        }

        protected override void OnUserSelection(object sender, SelectionEventArgs e)
        {
            base.OnUserSelection(sender, e);
            // Idle hints pause while a pick is resolved; ConvertResponseToMessage restarts them
            // unless the game ends on this pick.
            _idleTimer.Stop();
        }

        private void RunIdleAnimation()
        {
            _idleStepsCounter++;
            // With interval 2, the first tick only increments the counter. The second tick fires a
            // hint, draws a fresh interval and zeroes the counter.
            if (_idleStepsCounter >= _idleAnimationInterval)
            {
                ProcessIdleAnimation();
                _idleAnimationInterval = GetNextIdleAnimationStep();
                _idleStepsCounter = 0;
            }
        }

        private void ResetIdleCounter()
        {
            _idleStepsCounter = 0;
            _idleTimer.Start();
        }

        private void ProcessIdleAnimation()
        {
            var message = new RoundMessage
            {
                Result = ResultMessageType.PickAnimationMessage
            };
            message.SetValue("idleId", GetIdleAnimationItemId());

            MiniGameEngine.ProceedMessage(message, false);
        }

        private int GetIdleAnimationItemId()
        {
            // Assumes at least one unpicked item remains. If none do, Random.Next(0) returns 0 and
            // indexing the empty list throws.
            return _notSelectedIndexes[_random.Next(_notSelectedIndexes.Count)];
        }

        protected override INextRoundMessage CreateRestoreMessages(BonusLevelResponse bonusMessage)
        {
            // Restore replays past picks as messages, so idle hints are stopped first.
            if (_idleTimer != null)
            {
                _idleTimer.Stop();
            }

            var firtsRoundMessage = new RoundMessage
            {
                Result = ResultMessageType.SimpleRestoreMessage
            };
            InitializeStartMessage(firtsRoundMessage, bonusMessage);
           

            var bonusValues = bonusMessage.GetAdditionalValueList<object>("STATE_ITEMS");
            int selectionIndex = 0;

            var selections = new List<int>();
            // Any positive userChoices entry marks item i as picked. selections keeps the picks in
            // ascending index order, and restored reveals are paired with them in that order.
            for (int i = 0; i < bonusMessage.userChoices.Count; i++)
            {
                if (bonusMessage.userChoices[i] > 0)
                {
                    _notSelectedIndexes.Remove(i);
                    selections.Add(i);
                }
            }

            for (int i = 0; i < bonusValues.Count; i++)
            {
                var selectedItems = ((IEnumerable<object>)bonusValues[i]).Cast<int>().ToList();

                // Entry 0 of each part's list is skipped, and each later entry consumes the next
                // pick. The number of such entries must therefore not exceed the number of picks.
                // Example: lists [a,b,c] and [d,e] with picks 3,7,9 give 3→b as "0_1", 7→c as
                // "0_2" and 9→e as "1_1".
                for (int j = 1; j < selectedItems.Count; j++)
                {
                    var message = new RoundMessage { Result = ResultMessageType.PickMessage };
                    message.SelectionArgs = GetSelectionArgs(selections[selectionIndex]);
                    message.SelectedValue = selections[selectionIndex];

                    message.SetValue("Top", (selectedItems[j] % 10).ToString());
                    message.SetValue("Bottom", (selectedItems[j] / 10).ToString());
                    message.SetValue("ItemIndex", $"{i}_{j}");
                    message.SetValue("ItemId", selections[selectionIndex]);
                    selectionIndex++;

                    RestoreMessages.Add(message);
                }
            }

            // Only the start message is returned; the per-pick replay travels through
            // RestoreMessages.
            return new NextRoundMessage(1, firtsRoundMessage);
        }

        protected override IEnumerable<IMessageCore> ConvertResponseToMessage(BonusLevelResponse response, int localSelection)
        {
            // Because this is an iterator, this line and everything after it run only when the
            // result is enumerated.
            _notSelectedIndexes.Remove(localSelection);

            var scorePickMessage = new RoundMessage();
            scorePickMessage.Result = ResultMessageType.ScorePickMessage;
            scorePickMessage.SelectionArgs = GetSelectionArgs(localSelection);

            int partId = response.winningSet;
            // Index of the newest saved value in the winning part: three saved values give 2. The
            // angle table is read at itemId - 1, so this must be at least 1.
            int itemId = response.savedDataByLevels[partId].Count - 1;

            scorePickMessage.SetValue("Top", (response.userSelection % 10).ToString());
            scorePickMessage.SetValue("Bottom", (response.userSelection / 10).ToString());
            scorePickMessage.SetValue("ItemIndex", $"{partId}_{itemId}");
            scorePickMessage.DynamicActions.Add("FlyingAction", GetFlyingAction(partId, itemId - 1));
            scorePickMessage.DynamicActions.Add("RotateBoomObjectAction",
                GetBoomRotateActionAction(partId, itemId - 1));
            scorePickMessage.SetValue("ItemId", localSelection);
            yield return scorePickMessage;

            // In the Starting state this pick finishes the game: the remaining items are
            // auto-revealed, the boom plays and the last round receives the win.
            if (BonusGameState == BonusState.Starting)
            {
                var rotationItems = new List<int>();
                for (int i = 0; i < PicksCount; i++)
                {
                    // Unpicked items are collected in index order, and additionalIcons[i] is shown
                    // on the i-th of them. The response must therefore carry no more icons than
                    // there are unpicked items.
                    if (response.userChoices[i] == 0)
                    {
                        rotationItems.Add(i);
                    }
                }

                for (int i = 0; i < response.additionalIcons.Count; i++)
                {
                    var autoPickMessage = new RoundMessage();
                    autoPickMessage.Result = ResultMessageType.AutoPickMessage;
                    autoPickMessage.SetValue("Top", (response.additionalIcons[i] % 10).ToString());
                    autoPickMessage.SetValue("Bottom", (response.additionalIcons[i] / 10).ToString());
                    autoPickMessage.SetValue("ItemId", rotationItems[i]);
                    yield return autoPickMessage;
                }

                var boomMessage = new RoundMessage {Result = ResultMessageType.BonusBoomAnimation};
                boomMessage.SetValue("ItemId", partId);
                yield return boomMessage;

                var endMessage = new RoundMessage();
                // The win for the winning part, as computed from averageBet in
                // InitializeStartMessage.
                endMessage.SetValue("TotalWinResult", _prizes[partId]);
                yield return new NextRoundMessage(MiniGameEngine.LastRoundIndex, endMessage);
            }
            else
            {
                // Play continues, so the idle timer restarts with a zeroed counter.
                ResetIdleCounter();
            }
        }

        private AbstractAction GetFlyingAction(int pathId, int itenId)
        {
            // Rotates from 0 to the table angle over FlyingDuration ms; for example, row 2 with
            // item offset 0 turns to 90 degrees.
            return new RotateAction(
                _flyingObject,
                FlyingDuration,
                0,
                BonusDominosAngles[pathId][itenId]);
        }

        private AbstractAction GetBoomRotateActionAction(int pathId, int itenId)
        {
            // Uses the same target angle as the flying domino but over 100 ms, so the boom ends up
            // facing the same way.
            return new RotateAction(
                _boomObject,
                100,
                0,
                BonusDominosAngles[pathId][itenId]);
        }

        public override void Dispose()
        {
            if (_idleTimer != null)
            {
                _idleTimer.Stop();
                // Unsubscribing drops the timer's reference back to this plugin.
                _idleTimer.Elapsed -= RunIdleAnimation;
            }

            base.Dispose();
        }
    }
}
