/*
 * Drives a pick-style bonus round on an 18-item board. Each server response for a pick becomes a
 * sequence of round messages for the minigame engine, and a saved session is replayed into the
 * same messages on restore. Both paths send each choice through GetCustomRoundMessage, which
 * spends one pick and, when the revealed value is negative, grants extra picks and advances a
 * barrel counter. When the bonus state reaches Finish, GetLastRoundMessage reveals the untouched
 * items, and a win-all result adds a staggered reveal animation built by ShowUnselectedItems and
 * GetWinItemAnimation. The pick counter, barrel counter and selected-item list are shared instance
 * state that changes while the message iterators are enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evtero.Actions.Interval;
using Evtero.Ext;
using MinigameEngine;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure.Messaging;
using Evtero.Actions;
using Evtero.Scene;
using Evtero.Scene.V3;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Slots.Common.Plugin;
using BonusState = ZALVETIA.Machines.BonusState;

namespace ZALVETIA.Machines.Minigame
{
    public class MiniGame105 : MiniGamePluginV3.MiniGamePluginV3
    {
        /// <summary>
        /// Number of items on the board; GetLastRoundMessage scans indexes 0 to 17 and expects the
        /// value list to cover each of them.
        /// </summary>
        private const int MAX_PICKS = 18;
        
        /// <summary>
        /// Picks available at the start; InitializeStartMessage assigns the same value to _picks,
        /// written there as the literal 3.
        /// </summary>
        private const int START_PICKS = 3;
        
        /// <summary>
        /// Barrels needed for a win-all finish; compared with _barrelIndex once the bonus state is
        /// Finish.
        /// </summary>
        private const int BARREL_COUNT = 4;
        
        private const string WIN_TYPE = "WinType";
        
        private const string WIN_STATE = "win";
        
        private const string LOSE_STATE = "lose";
        
        private const string STATES_KEY = "States";
        
        private const string DIMMED_STATE = "dimmed";
        
        private const string BURREL_INDEX_KEY = "BurrelIndex";
        
        private const string WIN_PICKS_KEY = "WinPicks";
        
        private const string NOT_SELECTED_ITEMS_KEY = "NotSelectedItems";
        
        private const string NOT_SELECTED_TEXTS_KEY = "NotSelectedTexts";
        
        private const string SHOW_UNSELECTED_ITEMS_KEY = "ShowUnselectedItems";
        
        private const string OIL_DIMMED_STATE = "oil_dimmed";
        
        private const string PARTICLES_KEY = "Particles";
        
        /// <summary>
        /// Count of negative-value picks so far; each one posts the value before the increment as
        /// BurrelIndex, so the first posts 0 and a count of 4 means win-all.
        /// </summary>
        private int _barrelIndex;
        
        /// <summary>
        /// Picks remaining; lowered by one per choice and raised by the magnitude of any negative
        /// value.
        /// </summary>
        private int _picks;
        
        /// <summary>
        /// Board indexes already chosen, filled from saved choices on restore and from each live
        /// response; used to find the items still unrevealed at the end.
        /// </summary>
        private readonly List<int> _selectedItems = new List<int>(MAX_PICKS);
        
        public MiniGame105(IGameService gameService, MinigameStartParams startParams, SlotsGame game, int miniGameId = 105) : base(1, miniGameId, gameService, startParams, game)
        {
        }
        
        protected override void InitializeStartMessage(IRoundMessage initMessage, BonusLevelResponse bonusMessage)
        {
            base.InitializeStartMessage(initMessage, bonusMessage);
            
            // The start message advertises the full board size, while the private counter starts
            // at three picks.
            initMessage.Picks = 18;
            
            _picks = 3;
        }
        
        /// <summary>
        /// Replays a saved session: InitializeStartMessage resets the pick counter, then each
        /// stored choice goes through GetCustomRoundMessage in order so the counters end where the
        /// live game left them.
        /// </summary>
        protected override INextRoundMessage CreateRestoreMessages(BonusLevelResponse bonusMessage)
        {
            _selectedItems.AddRange(bonusMessage.userChoices);
            
            var initMessage = new RoundMessage(MessageResult.StartValues);
            
            InitializeStartMessage(initMessage, bonusMessage);
            
            var icons = bonusMessage.icons;
            
            var userChoices = bonusMessage.userChoices;
            
            long totalWin = 0;
            
            bool playStartAnimation = true;
            
            int nextRoundIndex = 0;
            
            // When earlier choices exist, the intro animation is skipped and play resumes at round
            // index 1 behind a Select message copied from the start message.
            if (userChoices.Count > 0)
            {
                playStartAnimation = false;
                
                nextRoundIndex = 1;
                
                var selectionMessage = new RoundMessage(MessageResult.Select);
                
                selectionMessage.InitFromRoundMessage(initMessage);
                
                RestoreMessages.Add(selectionMessage);
            }
            
            for (int i = 0; i < userChoices.Count; i++)
            {
                int choice = userChoices[i];
                // icons is read by position in the choice list, not by board index, so icons[i] is
                // the value revealed by the i-th pick.
                long icon = icons[i];
                // Only positive values add to the running total; negative ones are extra-pick
                // rewards. Example: values 50, -2, 30 give totals 50, 50, 80.
                if (icon > 0)
                {
                    totalWin += icon;
                }
                // AddRange enumerates the iterator at once, so _picks and _barrelIndex advance
                // here during restore.
                RestoreMessages.AddRange(GetCustomRoundMessage(totalWin, (int)icon, choice));
            }
            
            return new NextRoundMessage(nextRoundIndex, initMessage) { PlayStartAnimation = playStartAnimation };
        }
        
        /// <summary>
        /// As an iterator, nothing here runs until the engine enumerates it, and only then is the
        /// selection recorded and the counters changed.
        /// </summary>
        protected override IEnumerable<IMessageCore> ConvertResponseToMessage(BonusLevelResponse response, int localSelection)
        {
            var totalWin = (int)response.amount;
            
            var selectedValue = (int)response.levelAmount;
            
            _selectedItems.Add(response.userSelection);
            
            foreach (var message in GetCustomRoundMessage(totalWin, selectedValue, response.userSelection))
            {
                yield return message;
            }
            
            // BonusGameState is read after the pick messages have been yielded, so the final
            // reveal and finish message follow the last pick's messages.
            if (BonusGameState == BonusState.Finish)
            {
                var isWinAll = _barrelIndex == BARREL_COUNT;
                
                yield return GetLastRoundMessage(totalWin, response.icons, isWinAll);
                
                var finishMessage = GetFinishMessage(response);
                
                finishMessage.SetValue(WIN_TYPE, isWinAll ? WIN_STATE : LOSE_STATE);
                
                yield return new NextRoundMessage(MiniGameEngine.LastRoundIndex, finishMessage);
            }
        }
        
        /// <summary>
        /// Builds the end-of-game reveal from the full board values; values is indexed by board
        /// position, so it must hold at least MAX_PICKS entries.
        /// </summary>
        private IMessageCore GetLastRoundMessage(int totalWin, List<long> values, bool isWinAll)
        {
            var message = new RoundMessage(isWinAll ? MessageResult.WinAllValue : MessageResult.FinishValues)
            {
                AllValues = values.Cast<object>(),
                TotalWin = totalWin
            };
            
            // Capacity is only a sizing hint and assumes at most MAX_PICKS selections, since a
            // negative capacity makes the List constructor throw.
            var notSelectedItems = new List<int>(MAX_PICKS - _selectedItems.Count);
            
            var notSelectedTextItems = new List<int>(notSelectedItems.Capacity);
            
            var states = new List<string>(notSelectedItems.Capacity);
            
            for (int i = 0; i < MAX_PICKS; i++)
            {
                if (!_selectedItems.Contains(i))
                {
                    notSelectedItems.Add(i);
                    
                    // Unpicked items with a positive value keep a text label and use the dimmed
                    // state, while zero or negative ones use oil_dimmed; states stays parallel to
                    // notSelectedItems, one entry each.
                    if (values[i] > 0)
                    {
                        notSelectedTextItems.Add(i);
                        
                        states.Add(DIMMED_STATE);
                    }
                    else
                    {
                        states.Add(OIL_DIMMED_STATE);
                    }
                }
            }
            
            message.SetValue(NOT_SELECTED_ITEMS_KEY, notSelectedItems);
            
            if (!isWinAll)
            {
                message.SetValue(NOT_SELECTED_TEXTS_KEY, notSelectedTextItems);
                
                message.SetValue(STATES_KEY, states);
            }
            else
            {
                // On win-all, items are revealed by an animation instead of static states, and one
                // particle index per unpicked item is supplied, from 0 to the count minus one.
                message.DynamicActions.Add(SHOW_UNSELECTED_ITEMS_KEY, ShowUnselectedItems(notSelectedItems));
                
                message.SetValue(PARTICLES_KEY, Enumerable.Range(0, notSelectedItems.Count));
            }
            
            return message;
        }
        
        /// <summary>
        /// Splits the unpicked items into three interleaved lanes that run in parallel, each with
        /// its own win_effect node. It returns a zero-length action when there is no scene or
        /// nothing to show.
        /// </summary>
        private AbstractAction ShowUnselectedItems(List<int> indexes)
        {
            var scene = MiniGameEngine.CurrentRound.Scene;
            
            if (scene == null || indexes == null || indexes.Count == 0)
            {
                return new EmptyIntervalAction(0);
            }
            
            var rewardSkip = 3;
            
            var animationTime = 850;
            
            var actions = new List<AbstractIntervalAction>();
            
            // Lane i takes list positions i, i+3, i+6 and so on; with seven items the lanes get
            // positions 0, 3 and 6, then 1 and 4, then 2 and 5.
            for (int i = 0; i < rewardSkip; i++)
            {
                var boom = scene.BfSearch<ControlNode>($"win_effect_{i}");
                
                var winItemAnimation = GetWinItemAnimation(i, rewardSkip, indexes, scene, boom, animationTime);
                
                if (winItemAnimation.Any())
                {
                    // Lanes start staggered by a third of the item duration using integer
                    // division, giving delays of 0, 283 and 566 for 850. A lane with no items is
                    // dropped, so fewer than three items yield fewer lanes.
                    actions.Add(new SequenceInterval(new EmptyIntervalAction(animationTime * i / rewardSkip),
                            new SequenceInterval(winItemAnimation)));
                }
            }
            
            return new ParallelInterval(actions);
        }
        
        /// <summary>
        /// Builds one step per item in a lane. Nodes are looked up when the action is built, but
        /// the lambdas run only when each step plays, so the item position is copied to the effect
        /// node at play time.
        /// </summary>
        private List<AbstractIntervalAction> GetWinItemAnimation(int startiIndex, int skip, List<int> indexes, ContainerNode scene, ControlNode boom, int animDuration)
        {
            var list = new List<AbstractIntervalAction>();
            
            var itemSound = scene.BfSearch<ControlNode>("item_sound");
            
            for (int i = startiIndex; i < indexes.Count; i+= skip)
            {
                var item = scene.BfSearch<ControlNode>($"item_{indexes[i]}");
                
                var text = scene.BfSearch<ControlNode>($"text_{indexes[i]}");
                
                var oil = scene.BfSearch<ControlNode>($"oil_{indexes[i]}");
                
                // Each step resets the lane's shared effect node, moves it onto the item and
                // switches the shared sound off, then fires the win states together. The empty
                // interval runs alongside them for animDuration, so the next item in the lane
                // starts only after it ends.
                list.Add(
                    new SequenceInterval(
                        new FuncIntervalAction(() => boom.PostStateMachineEvent("default"), true),
                        new FuncIntervalAction(() => boom.TransformModel.Position = item.TransformModel.Position, true),
                        new FuncIntervalAction(() => itemSound.PostStateMachineEvent("off"), true),
                        new ParallelInterval(
                            new EmptyIntervalAction(animDuration),
                            new FuncIntervalAction(() => boom.PostStateMachineEvent(WIN_STATE), true),
                            new FuncIntervalAction(() => item.PostStateMachineEvent(WIN_STATE), true),
                            new FuncIntervalAction(() => oil.PostStateMachineEvent(WIN_STATE), true),
                            new FuncIntervalAction(() => text.PostStateMachineEvent("win_dimmed"), true),
                            new FuncIntervalAction(() => itemSound.PostStateMachineEvent(WIN_STATE), true)
                        )
                    )
                );
            }
            
            return list;
        }
        
        /// <summary>
        /// Produces the messages for one pick and changes _picks and _barrelIndex as it is
        /// enumerated, so each call should be enumerated once and in pick order.
        /// </summary>
        private IEnumerable<IRoundMessage> GetCustomRoundMessage(long totalWin, int selectedValue, int selectionIndex)
        {
            // The pre-decrement spends the pick before the chest message reports the remaining
            // count.
            yield return new RoundMessage(MessageResult.Chest)
            {
                Picks = --_picks, 
                
                SelectionArgs = GetSelectionArgs(selectionIndex)
            };
            
            var message = GetRoundMessage(totalWin, _picks, selectedValue, selectionIndex);
            
            // A negative value is an extra-pick reward. Example: with 2 picks left after the chest
            // and a value of -3, WinPicks is 2, picks become 5, and BurrelIndex gets the barrel
            // count before the increment.
            if (selectedValue < 0)
            {
                message.SetValue(WIN_PICKS_KEY, _picks);
                
                _picks -= selectedValue;
                
                message.Picks = _picks;
                
                message.Result = MessageResult.Free;
                
                message.SetValue(BURREL_INDEX_KEY, _barrelIndex++);
            }
            else
            {
                // Zero and positive values are both reported as NoWin, though selectedValue has
                // already been passed to GetRoundMessage.
                message.Result = MessageResult.NoWin;
            }
            
            yield return message;
            
            // A reward pick is followed by a copy of its message, marked Gift while the bonus
            // continues and StartValues once it has finished.
            if (message.Result == MessageResult.Free)
            {
                var roundMessage = new RoundMessage(BonusGameState != BonusState.Finish ? MessageResult.Gift : MessageResult.StartValues);
                
                roundMessage.InitFromRoundMessage((RoundMessage)message);
                
                yield return roundMessage;
            }
        }
    }
}
