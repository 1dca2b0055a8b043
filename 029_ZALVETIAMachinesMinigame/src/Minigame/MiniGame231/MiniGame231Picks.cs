/*
 * Plays a board of 26 picks in which each server response reveals one prize. Depending on the
 * prize type it raises a free-spin counter, moves a ticket progress bar toward 250, or shows a
 * free-spin key. It tracks which indexes are picked and which are still open. On restore it
 * rebuilds that state from two lists in the response's additional values. When the bonus finishes,
 * the unpicked items get random filler states and values, and the free-spins event is raised. If
 * the response moves to another level instead, control passes to the next-round handler.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Minigame.MiniGame196;
using ZALVETIA.Machines.Minigame.MiniGamePluginV3;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.Slot231.Config;
using ZALVETIA.Machines.Slot.SlotCommon.Slot231.Slot231Events;
using Core;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure.Interface;
using MinigameEngine.Infrastructure.Messaging;
using Evtero.Actions;
using Evtero.Components;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.API.Model.Machine;
using System;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Minigame.Minigame.MiniGame231
{
    public class MiniGame231Picks : MiniGameBase<Slot231BonusResponse>, ISeparatedMiniGame231<Slot231BonusResponse>
    {
        private const string UpdateProgressKey = "updateProgress";
        private const string TicketsStateKey = "ticketsState";
        private const string ProgressStateKey = "progressState";

        private const string NotSelectedItems = "notSelectedItems";

        private const string RandomMulti = "random_multi";
        private const string TallWild = "tall_wild";
        private const string RandomWild = "random_wild";
        private const string FreeSpins = "free_spins";
        private const string Progress = "progress";

        private const int PicksBonusLevelId = 0;

        private readonly IReadOnlyList<Slot231BonusPrizeMessage> _prizes;
        private readonly List<int> _notSelectedItems;
        private readonly List<int> _selectedItems;
        private readonly Random _random;
        private AbstractTextRendererNode _fsCounter;
        private ProgressBarNode _progressBar;
        private int _currentFs;
        /// <summary>
        /// Maps the freeSpinModeId of a key prize to its display state; ids other than 1, 2 and 3
        /// make the dictionary lookup throw.
        /// </summary>
        private readonly Dictionary<int, string> _mapIdToCode = new Dictionary<int, string>
        {
            {1, RandomMulti}, {2, TallWild}, {3, RandomWild}
        };
        private AbstractTextRendererNode _pointsText;
        private const int MaxPicks = 26;
        private const int MaxProgress = 250;
        /// <summary>
        /// Upper bound of the random filler values: Next(7) + 1 gives 1 to 7.
        /// </summary>
        private const int MaxProgressIncrement = 7;

        public MiniGame231Picks(
             double bet, 
             IMiniGame miniGameEngine, 
             List<IMessageCore> restoreMessages, 
             MinigameResourceManager resourceManager, 
             IReadOnlyList<Slot231BonusPrizeMessage> prizes) : base(bet, null, miniGameEngine, restoreMessages, resourceManager)
        {
            _selectedItems = new List<int>();
            // Starts with every index from 0 to 25 open; each pick moves one index into
            // _selectedItems.
            _notSelectedItems = new List<int>(Enumerable.Range(0, MaxPicks));
            _prizes = prizes;
            _random = new Random();
        }

        public event StartFreeSpins OnStartFreeSpins;
        public event StartNextRound OnStartNextRound;
        public override bool IsIdleAnimationSupported => false;

        public void Initialize(Slot231BonusResponse response, GameComponent scene)
        {
            _fsCounter = scene.FindById<AbstractTextRendererNode>("freespin_text");
            // The free-spin counter starts from response.multiplayer, truncated to int, and
            // HandleFreeSpinsWin adds one per extra-spin prize.
            _fsCounter.TextRenderer.Text= response.multiplayer.ToString();
            _currentFs = (int)response.multiplayer;

            _progressBar = scene.FindById<ProgressBarNode>(Progress);
            _progressBar.Numeric.Value = GetCurrentProgressBarValue(response.winningSet);

            _pointsText = scene.FindById<AbstractTextRendererNode>("points_txt");
            _pointsText.TextRenderer.Text = RenderProgressLabel(response.winningSet);
        }

        public override void InitializeStartMessage(IRoundMessage initMessage, Slot231BonusResponse response)
        {
            // The return value is discarded; the call is made for its side effects of restoring
            // picked indexes and queuing a restore message.
            CreateRestoreMessages(response);
            initMessage.Picks = MaxPicks;
        }

        public override INextRoundMessage CreateRestoreMessages(Slot231BonusResponse restore)
        {
            // The first list holds the picked board indexes; the second holds prize ids, which are
            // resolved through GetPrize into states and values.
            var prevSelected = restore.GetAdditionalValueList<int>("USER_CHOISE_IN_NEW_LEWEL");
            var prevSelectedStates = restore.GetAdditionalValueList<int>("RESTORE_ICONS");
            var selectionMessage = new RoundMessage(MessageResult.Welcome) { Picks = MaxPicks };
            var nextRoundMessage = new NextRoundMessage(PicksBonusLevelId, selectionMessage);
            // If either list is missing, only the welcome message is returned and no picks are
            // marked as made.
            if (prevSelected == null || prevSelectedStates == null)
                return nextRoundMessage;
            prevSelected.ForEach(x =>
            {
                _selectedItems.Add(x);
                _notSelectedItems.Remove(x);
            });

            selectionMessage.SelectionArgs = new SelectionEventArgs(_selectedItems, -1);

            var restoreMessage = new RoundMessage(MessageResult.SelectionRestored);
            restoreMessage.SetValue("selectedIndexes", prevSelected);
            // Select is lazy, so GetPrize and GetState run, and throw on an unknown id, only when
            // the stored sequence is enumerated.
            restoreMessage.SetValue("selectedStates", prevSelectedStates.Select(x=>GetState(GetPrize(x))));
            restoreMessage.SetValue("selectedValues", prevSelectedStates.Select(x => GetPrize(x).value));
            RestoreMessages.Add(restoreMessage);
            return nextRoundMessage;
        }

        /// <summary>
        /// As an iterator, none of this runs until the result is enumerated. The selection lists
        /// change, the counter updates and the events fire as the caller advances through it.
        /// </summary>
        public override IEnumerable<IMessageCore> ConvertResponseToMessage(Slot231BonusResponse response, int localSelection)
        {
            _selectedItems.Add(response.userSelection);
            _notSelectedItems.Remove(response.userSelection);

            // levelAmount carries the id of the prize won on this pick, not an amount.
            var prize = GetPrize((int)response.levelAmount);
            var currentWin = GetState(prize);
            var selectionMessage = new RoundMessage(MessageResult.SelectionChosen);

            selectionMessage.SetValue("selectedIndex", response.userSelection);
            selectionMessage.SetValue("selectedState", currentWin);
            selectionMessage.SetValue("progressResult",prize.value);

            selectionMessage.SelectionArgs = new SelectionEventArgs(_selectedItems, -1);
            HandleFreeSpinsWin(currentWin);
            HandleProgressWin(currentWin, selectionMessage, response.winningSet, response.userSelection);
            yield return selectionMessage;

            if (response.GetBonusState() == BonusState.Finished)
            {
                var lastRoundMessage = new RoundMessage(MessageResult.Finished);
                lastRoundMessage.SetValue(NotSelectedItems, _notSelectedItems);
                //Fake values
                lastRoundMessage.SetValue("notSelectedStates", FakeDimmedStates(currentWin));
                lastRoundMessage.SetValue("notSelectedValues", FakeDimmedValues());
                yield return lastRoundMessage;
                // Raised only after the Finished message is consumed, and with the final ticket
                // total from winningSet.
                OnStartFreeSpins?.Invoke(prize.freeSpinModeId, _currentFs, response.winningSet);
            }
            else if (response.bonusLevel != PicksBonusLevelId)
            {
                yield return new RoundMessage(MessageResult.NextRoundReady);
                // Yields whatever the next-round handler returns, which is null if nothing is
                // subscribed.
                yield return OnStartNextRound?.Invoke(response);
            }
        }

        private void HandleProgressWin(string currentWin, RoundMessage roundMessage, int winningSet, int userSelection)
        {
            var isProgressWin = currentWin == Progress;
            // A progress win gets an action that moves the bar and label to winningSet. Other wins
            // get an empty action, so the UpdateProgressKey entry is always present.
            AbstractAction progressSequence = isProgressWin
                ? new FuncIntervalAction(() =>
                        {
                            _progressBar.Numeric.Value = GetCurrentProgressBarValue(winningSet);
                            _pointsText.TextRenderer.Text = RenderProgressLabel(winningSet);
                        }, doActionOnEnd: false)
                : new FuncIntervalAction(() => { }, doActionOnEnd: false);

            roundMessage.DynamicActions.Add(UpdateProgressKey, progressSequence);
            // For example, a progress win on index 4 sets the state "fly_4"; all other wins use
            // "default".
            roundMessage.SetValue(ProgressStateKey, isProgressWin ? $"fly_{userSelection}" : "default");
            roundMessage.SetValue(TicketsStateKey, isProgressWin ? "win" : "default");
        }

        private void HandleFreeSpinsWin(string currentWin)
        {
            if (currentWin == FreeSpins)
            {
                _currentFs++;
                _fsCounter.TextRenderer.Text = _currentFs.ToString();
            }
        }

        private float GetCurrentProgressBarValue(int currentProgress)
        {
            // The result is not clamped: 125 tickets give 0.5, and 300 give 1.2.
            return currentProgress / (float)MaxProgress;
        }

        private string RenderProgressLabel(int winningSet)
        {
            // Unlike the bar, the label is capped: 300 tickets show "250/250".
            var leftInterval = winningSet < MaxProgress ? winningSet : MaxProgress;
            return $"{leftInterval}/{MaxProgress}";
        }

        private List<int> FakeDimmedValues()
        {
            return _notSelectedItems.Select(x => _random.Next(MaxProgressIncrement) + 1).ToList();
        }

        private List<string> FakeDimmedStates(string win)
        {
            var availableWins = new List<string>() {Progress, FreeSpins};
            // Next(10) % 2 is 0 or 1, so each open item first gets progress or free spins at
            // random.
            var randomWins = _notSelectedItems.Select(x => _random.Next(10) % 2).Select(x => availableWins[x]).ToList();

            var availableMultis = new List<string>() {RandomMulti, TallWild, RandomWild};
            // The key just won is removed, so the filler shows only the other keys; if win is not
            // a key, all three stay.
            availableMultis.Remove(win);

            // Spreads the remaining keys evenly. For example, 16 open items and 2 keys give count
            // 8, so positions 0 and 8 are overwritten.
            var count = randomWins.Count / availableMultis.Count;
            for (var i = 0; i < availableMultis.Count; i++)
            {
                randomWins[count * i] = availableMultis[i];
            }

            return randomWins;
        }

        private string GetState(Slot231BonusPrizeMessage prize)
        {
            switch (prize.type)
            {
                case BonusPrizeType.KEY_FOR_FREE_SPIN:
                    return _mapIdToCode[prize.freeSpinModeId];
                case BonusPrizeType.EXTRA_FREE_SPIN:
                    return FreeSpins;
                case BonusPrizeType.TICKETS:
                    return Progress;
                default:
                    throw new AppException(
                        $"Should never get there. Passed value is '{prize.type}'");
            }
        }

        /// <summary>
        /// Single throws if no prize, or more than one, has this id.
        /// </summary>
        private Slot231BonusPrizeMessage GetPrize(int id) => _prizes.Single(x => x.id == id);
    }
}
