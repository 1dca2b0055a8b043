/*
 * Runs a two-round pick bonus in which 24 first-round items reveal coins or Pick prizes, followed
 * by 4 second-round items. ConvertResponseToMessage turns each server response into scene
 * messages: it reveals the pick and adds any coins to _currentWin. Once bonusLevel is non-zero, it
 * dims the remaining items and then, depending on BonusGameState, opens the second round or sends
 * a total-win popup to the last round. The builders share _notSelectedItems and
 * _isSecondRoundPlaying, so the order they run in decides which round's indexes and state names
 * they use. Restores rebuild the first-round board from earlier picks.
 */
using ZALVETIA.Machines.Minigame.MiniGamePluginV3;
using ZALVETIA.Machines.Minigame.Minigame.MiniGame188;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure.Messaging;
using System;
using System.Collections.Generic;
using System.Linq;

using ZALVETIA.Machines.Slot.SlotCommon.Slot153;
using Evtero;
using Evtero.Ext;
using Evtero.Utils;
using ZALVETIA.Machines.Slot.Events.TopPanelEvents;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Slots.Common.Plugin;
using Slots.Common.Utils;
using static System.Linq.Enumerable;
using IMessageCore = MinigameEngine.Infrastructure.Messaging.IMessageCore;

namespace ZALVETIA.Machines.Minigame.Minigame.MiniGame214
{
    public class MiniGame214 : MiniGamePluginV3<BonusLevelResponse<Slot188BonusPrizeMessage>>
    {
        private const string CurrentWinAmount = "currentWinAmount";
        private const string SelectedBoardState = "selectedBoardState";
        private const string SelectedWheelState = "selectedWheelState";
        private const string SelectedSectors = "selectedSectors";
        private const string WinWheelState = "winWheelState";
        private const string WheelWinAnim = "win_5";
        private const string CoinsItemState = "coins_";
        private const string WheelItemState = "wheel_";
        private const string IreneItemState = "irene_";
        private const string IrenePopupPageState = "irene";

        private const int ReminderTime = 10000;
        private const int FirstRoundItemsCount = 24;
        private const int SecondRoundItemsCount = 4;
        /// <summary>
        /// A Pick prize's id minus this gives its wheel sector, e.g. id 10 gives sector 2.
        /// </summary>
        private const int CoinsUniqPrizes = 8;
        private const int IrenePrizeId = 7;

        private const int WheelRoundId = 0;
        private const int IreneRoundId = 1;
        private const int FinalRoundId = 2;
        
        /// <summary>
        /// These are engine round indexes used with NextRoundMessage and RoundReady events, unlike
        /// IreneRoundId and FinalRoundId, which are matched against response.bonusLevel.
        /// </summary>
        private const int FirstRoundId = 1;
        private const int SecondRoundId = 2;

        /// <summary>
        /// Holds the indexes still unrevealed in the current round; picks outside it are ignored,
        /// and the second round replaces it with a new list of 0 to 3.
        /// </summary>
        private List<int> _notSelectedItems;
        private bool _isSecondRoundPlaying;
        /// <summary>
        /// Sum of the coinsPrize values revealed so far, which SetCurrentAmount multiplies by
        /// averageBet.
        /// </summary>
        private double _currentWin;
        private GameTimer _remindTimer;

        public MiniGame214(
            IGameService gameService,
            MinigameStartParams startParams,
            SlotsGame game,
            int subGameId = 214
        ) : base(FirstRoundId, subGameId, gameService, startParams, game)
        {
            _notSelectedItems = new List<int>(Range(0, FirstRoundItemsCount));
        }

        protected override void InitializeStartMessage(IRoundMessage initMessage, BonusLevelResponse<Slot188BonusPrizeMessage> bonusMessage)
        {
            initMessage.Picks = FirstRoundItemsCount;
            SetCurrentAmount(initMessage, bonusMessage.averageBet);
            base.InitializeStartMessage(initMessage, bonusMessage);
            EventAggregator.SendMessage<Slot153Events.BonusStart>();
        }

        public override void Start()
        {
            base.Start();
            this.EventAggregator.SendMessageAsync(new TopPanelVisible(false));
        }

        public override void Stop()
        {
            base.Stop();
            _remindTimer?.Stop();
            this.EventAggregator.SendMessageAsync(new TopPanelVisible(true));
        }

        protected override void OnRoundReady(object sender, RoundReadyEventArgs e)
        {
            // Only a first-round ready event whose result is Popup or Popup2 sets up the reminder
            // timer.
            if (e.RoundIndex == FirstRoundId && (e.RoundContext.Result == MessageResult.Popup2 || e.RoundContext.Result == MessageResult.Popup))
            {
                CreateTimer();
            }
        }

        protected override IEnumerable<IMessageCore> ConvertResponseToMessage(BonusLevelResponse<Slot188BonusPrizeMessage> response, int localSelection)
        {
            // Because this method is an iterator, these calls run only when enumeration begins,
            // and the Start at the end runs only after every message has been taken.
            _remindTimer?.Stop();
            _remindTimer?.Reset();

            // Single throws unless exactly one start-game prize has the id sent back as
            // levelAmount.
            var prize = StartBonusGameMessage.bonusPrizeMessages.Single(x => x.id == (int)response.levelAmount);

            yield return CreateCommonRoundWinMessage(response, prize);
            if (prize.type == BonusPrizeType.Pick)
            {
                yield return CreateWheelMessage(prize);
            }

            // A non-zero bonusLevel ends the current board: the remaining items are dimmed, and
            // then either the finish popup or the second round follows.
            if (response.bonusLevel != 0)
            {
                if (BonusGameState == BonusState.Recover)
                {
                    StopMessagesQueue(true);
                    ClearMessagesQuery();

                    // On the final round the popup never gets the IrenePrizeId page; otherwise it
                    // gets that page when this pick's prize id is IrenePrizeId (7).
                    if (response.bonusLevel == FinalRoundId)
                    {
                        yield return CreateCommonRoundDimmedMessage(response);
                        yield return CreateFinishPopupMessage(response, false);
                    }
                    else
                    {
                        yield return CreateCommonRoundDimmedMessage(response);
                        yield return CreateFinishPopupMessage(response, prize.id == IrenePrizeId);
                    }
                }
                else
                {
                    // The dimmed message must be built before CreateSecondRoundStartMessage flips
                    // _isSecondRoundPlaying and replaces _notSelectedItems, so that it still uses
                    // first-round indexes and states and sets the wheel win animation.
                    yield return CreateCommonRoundDimmedMessage(response, true);
                    yield return CreateSecondRoundStartMessage();
                }
            }

            // The timer exists only once a first-round ready event with a Popup or Popup2 result
            // has called CreateTimer (a restored board); a new game's picks go on without it.
            _remindTimer?.Start();
        }

        private RoundMessage CreateCommonRoundWinMessage(BonusLevelResponse<Slot188BonusPrizeMessage> response, Slot188BonusPrizeMessage prize)
        {
            // Removing the pick here means later dimmed messages list only the items still hidden.
            _notSelectedItems.Remove(response.userSelection);

            // The state prefix takes the suffix "win", e.g. a coins prize gives "coins_win" and a
            // first-round Pick prize gives "wheel_win".
            var prizeState = _isSecondRoundPlaying ? GetSecondRoundItemStateByPrize(prize) : GetFirstRoundItemStateByPrize(prize);
            // Only coin prizes add to _currentWin; Pick and other prizes count as 0.
            var prizeAmount = prize.type == BonusPrizeType.Coins ? prize.coinsPrize : 0;
            _currentWin += prizeAmount;
            
            var message = new RoundMessage(MessageResult.Ok);
            message.SetValue("selectedIndex", response.userSelection);
            message.SetValue("selectedState", prizeState + "win");
            message.SetValue("selectedValue", prizeAmount);

            // Only the first round updates the running amount and the board state; the board shows
            // "win" when this pick paid coins.
            if (!_isSecondRoundPlaying)
            {
                SetCurrentAmount(message, response.averageBet);
                var boardState = prizeAmount > 0 ? "win" : "default";
                message.SetValue(SelectedBoardState, boardState);
            }

            return message;
        }

        private NextRoundMessage CreateFinishPopupMessage(BonusLevelResponse<Slot188BonusPrizeMessage> response, bool isMainPrizeFound)
        {
            var message = new RoundMessage(MessageResult.Skip);
            message.SetValue("selectedState", isMainPrizeFound ? IrenePopupPageState : "default");
            message.SetValue("TotalWinResult", response.totalWin.ToCommaSeparatedString());

            return new NextRoundMessage(MiniGameEngine.LastRoundIndex, message);
        }
        
        private NextRoundMessage CreateSecondRoundStartMessage()
        {
            // The second round tracks indexes 0 to 3, and from here the builders use second-round
            // state names.
            _notSelectedItems = new List<int>(Range(0, SecondRoundItemsCount));
            _isSecondRoundPlaying = true;
            var roundMessage = new RoundMessage(MessageResult.Skip);
            return new NextRoundMessage(SecondRoundId, roundMessage);
        }

        private RoundMessage CreateWheelMessage(Slot188BonusPrizeMessage prize)
        {
            var roundMessage = new RoundMessage(MessageResult.Response);
            roundMessage.SetValue(SelectedWheelState, $"win_{prize.id - CoinsUniqPrizes}");
            return roundMessage;
        }

        protected override INextRoundMessage CreateRestoreMessages(BonusLevelResponse<Slot188BonusPrizeMessage> response)
        {
            // A restore at bonusLevel IreneRoundId (1) goes straight to the second round without
            // rebuilding the first-round board.
            if (response.bonusLevel == IreneRoundId)
            {
                return CreateSecondRoundStartMessage();
            }
            
            var selectedIndexes = response.GetNewLevelChoice();
            var selectedValues = response.GetRestoredIcons();

            var restorePickIndexes = new List<int>();
            var restoreStates = new List<string>();
            var restoreValues = new List<string>();
            var restoreSectors = new List<int>();

            // Picks reads _notSelectedItems.Count here, before the earlier selections are removed
            // below.
            var startMessage = new RoundMessage(MessageResult.Popup)
            {
                Picks = _notSelectedItems.Count
            };

            // With no restored values, the four lists stay empty but are still sent, along with
            // the running amount.
            if (!selectedValues.IsNullOrEmpty())
            {
                _notSelectedItems.RemoveAll(x => selectedIndexes.Contains(x));

                for (var i = 0; i < selectedIndexes.Count; i++)
                {
                    var index = selectedIndexes[i];

                    // A repeated index is counted once, so its prize isn't added to _currentWin
                    // twice; values are paired with indexes by position i.
                    if (restorePickIndexes.Contains(index))
                    {
                        continue;
                    }
                    
                    var prize = response.bonusPrizeMessages.Single(x => x.id == selectedValues[i]);
                    var prizeValue = prize.type == BonusPrizeType.Coins ? prize.coinsPrize : 0;

                    _currentWin += prizeValue;

                    restorePickIndexes.Add(index);
                    // Each restored item gets its shortened coin value and a "coins_static" or
                    // "wheel_static" state, and Pick prizes also add their wheel sector.
                    restoreValues.Add(FormatWinValue(prizeValue));
                    restoreStates.Add($"{GetFirstRoundItemStateByPrize(prize)}static");
                    
                    if (prize.type == BonusPrizeType.Pick)
                    {
                        restoreSectors.Add(prize.id - CoinsUniqPrizes);
                    }
                }

                startMessage.SelectionArgs = new SelectionEventArgs(selectedIndexes, -1);
            }
            
            
            startMessage.SetValue("selectedStates", restoreStates);
            startMessage.SetValue("selectedIndexes", restorePickIndexes);
            startMessage.SetValue("selectedValues", restoreValues);
            startMessage.SetValue(SelectedSectors, restoreSectors);
            SetCurrentAmount(startMessage, response.averageBet);
            // The popup-result start message goes to RestoreMessages, while the returned message
            // reopens the first round with its start animation off.
            RestoreMessages.Add(startMessage);
            
            var firstRoundMessage = new RoundMessage(MessageResult.Skip);
            SetCurrentAmount(firstRoundMessage, response.averageBet);
            return new NextRoundMessage(FirstRoundId, firstRoundMessage)
            {
                PlayStartAnimation = false
            };
        }

        private IMessageCore CreateCommonRoundDimmedMessage(BonusLevelResponse<Slot188BonusPrizeMessage> response, bool isWinCurrentRound = false)
        {
            // The state function is fixed when the message is built, so a later switch to the
            // second round doesn't change the lazily computed states.
            var getStateByPrize = _isSecondRoundPlaying
                ? (Func<Slot188BonusPrizeMessage, string>)GetSecondRoundItemStateByPrize
                : GetFirstRoundItemStateByPrize;

            // Each remaining index is looked up in response.icons to get a prize id, and then in
            // the first start-game prize with that id.
            var notSelectedPrizes = _notSelectedItems
                .Select(x => response.icons[x])
                .Select(id => StartBonusGameMessage.bonusPrizeMessages
                    .First(x => x.id == id))
                .ToList();

            var notSelectedStates = notSelectedPrizes.Select(x => getStateByPrize(x) + "dim");
            var message = new RoundMessage(MessageResult.ResponsePopup);
            message.SetValue("notSelectedIndexes", _notSelectedItems);
            message.SetValue("notSelectedStates", notSelectedStates);
            // Values are the coinsPrize of every remaining prize, whatever its type.
            message.SetValue("notSelectedValues", notSelectedPrizes.Select(x => x.coinsPrize));
            if (!_isSecondRoundPlaying)
            {
                // In the first round only, the wheel state is "win_5" when isWinCurrentRound is
                // set, which the non-Recover path does before the second round; otherwise it is
                // "off".
                message.SetValue(WinWheelState, isWinCurrentRound ? WheelWinAnim : "off");
            }

            return message;
        }

        protected override void OnUserSelection(object sender, SelectionEventArgs e)
        {
            // Picks of indexes already revealed or outside the current round are dropped; accepted
            // picks pause the current round before the base handles them.
            if (_notSelectedItems.Contains(e.ValueToServer))
            {
                MiniGameEngine.CurrentRound.Pause();
                base.OnUserSelection(sender, e);
            }
        }

        protected string GetFirstRoundItemStateByPrize(Slot188BonusPrizeMessage prize)
        {
            return prize.type == BonusPrizeType.Coins ? CoinsItemState : WheelItemState;
        }

        protected string GetSecondRoundItemStateByPrize(Slot188BonusPrizeMessage prize)
        {
            return prize.id == IrenePrizeId ? IreneItemState : CoinsItemState;
        }

        protected void SetCurrentAmount(IRoundMessage message, double averageBet)
        {
            // E.g. coins of 5 and 3 revealed with averageBet 2 give 8 × 2 = 16.
            var amount = _currentWin * averageBet;
            message.SetValue(CurrentWinAmount, amount.ToCommaSeparatedString());
        }

        protected string FormatWinValue(double win)
        {
            // The cast to long drops any fraction, e.g. 1234.9 becomes 1234 before shortening with
            // banker's rounding.
            return ((long) win).ToShortenedString(3, 1, "#.#", Slots.Common.Utils.TypeExtensions.RoundingMode.BankersRoundToEven);
        }

        private void RemindUserToClick()
        {
            var message = new RoundMessage(MessageResult.FakePopup);
            MiniGameEngine.ProceedMessage(message, false);
        }

        private void CreateTimer()
        {
            // The timer is created once and later ready events reuse it; its Elapsed handler sends
            // a FakePopup message after ReminderTime.
            if (_remindTimer == null)
            {
                _remindTimer = new GameTimer(ReminderTime, Scene.Game.FramePulse, GameTimer.TimerMode.Delayed);
                _remindTimer.Elapsed += RemindUserToClick;
            }
        }

        public override void Dispose()
        {
            // Unsubscribing detaches RemindUserToClick from the timer before the base disposes.
            _remindTimer?.Stop();
            if (_remindTimer != null)
            {
                _remindTimer.Elapsed -= RemindUserToClick;
            }

            base.Dispose();
        }
    }
}
