/*
 * Runs a self-playing pick mini game. Initialize finds the scene objects and builds the prize
 * catalogue, SetGameData builds a board around a given win item, and PlayGameAsync animates it.
 * Items are hidden one by one until only the two flagged IsLast remain: the winning one and a
 * random decoy. The decoy is then hidden and the win is shown. Every wait goes through the
 * frame-pulse timer with the token from SetGameData. Calls must come as Initialize, SetGameData,
 * PlayGameAsync, since each relies on state set by the one before.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Evtero;
using Evtero.Ext;
using Evtero.Scene.V2;
using Slots.Common.Utils;

namespace ZALVETIA.Machines.Slot.Slot.Slot197.Minigame
{
    class Slot197AutoPlayMiniGameController
    {
        #region Events
        /// <summary>
        /// Raised after the win animation starts and before the final hide delay, so listeners
        /// react while the prize is still on screen.
        /// </summary>
        public event Action PrizeShowed;
        #endregion

        #region Constants
        private const string DefaultStateName = "default";
        #endregion

        #region Fields
        /// <summary>
        /// Used both for shuffles, by sorting on random keys, and for picking the decoy item.
        /// </summary>
        private readonly System.Random _random = new System.Random();

        private readonly IAutoPlayGameConfig _config;
        private readonly IAutoPlayMiniGameNameConvention _names;

        private SceneObject _game;
        private SceneObject _field;
        private SceneObject _title;
        private readonly SceneObject _scene;

        /// <summary>
        /// Twelve prize kinds built in Initialize; the first FixedItemCount of them, in list order,
        /// are always put on the board.
        /// </summary>
        private IReadOnlyList<Slot197PrizeItem> _variants = new List<Slot197PrizeItem>();

        private Slot197PrizeItem _winItem;
        /// <summary>
        /// Board items sorted by Index, rebuilt on each SetGameData call.
        /// </summary>
        private List<Slot197PrizeItem> _gameItems = new List<Slot197PrizeItem>();
        /// <summary>
        /// Supplied per game; its token cancels waits and makes Hide skip the reset.
        /// </summary>
        private CancellationTokenSource _cts;
        #endregion

        #region Constructors
        public Slot197AutoPlayMiniGameController(SceneObject scene, IAutoPlayMiniGameNameConvention names, IAutoPlayGameConfig config)
        {
            _scene = scene;
            _names = names;
            _config = config;
        } 
        #endregion

        #region Public methods
        public void Initialize()
        {
            _game = _scene.FindById(_names.GameObjectId);
            _title = _game.FindById(_names.TitleObjectId);
            _field = _game.FindById(_names.FieldObjectId);

            // Order matters: with the default FixedItemCount of 6, the three jackpots and three
            // free-spin entries are always placed, and only coins entries are drawn at random.
            _variants = new List<Slot197PrizeItem>
            {
                new Slot197PrizeItem(_names.MinorStateId, 25),
                new Slot197PrizeItem(_names.MajorStateId, 50),
                new Slot197PrizeItem(_names.GrandStateId, 250),

                new Slot197PrizeItem(_names.FreeSpinsStateId, 7),
                new Slot197PrizeItem(_names.FreeSpinsStateId, 10),
                new Slot197PrizeItem(_names.FreeSpinsStateId, 15),

                new Slot197PrizeItem(_names.CoinsStateId, 5),
                new Slot197PrizeItem(_names.CoinsStateId, 10),
                new Slot197PrizeItem(_names.CoinsStateId, 12),
                new Slot197PrizeItem(_names.CoinsStateId, 15),
                new Slot197PrizeItem(_names.CoinsStateId, 20),
                new Slot197PrizeItem(_names.CoinsStateId, 25)
            };
        }

        public void SetGameData(Slot197PrizeItem winItem, long multiplier, CancellationTokenSource cts)
        {
            _winItem = winItem;
            // Flags go on the caller's instance; if it is appended to the board it keeps them,
            // otherwise a matching board copy gets the same flags.
            _winItem.IsLast = true;
            _winItem.IsWin = true;

            // Built before the multiplier is applied, so the match against the win item compares
            // unscaled values.
            _gameItems = GetGameItems();

            // Scales every coins item, including the win item when it was appended, e.g. a value
            // of 5 with multiplier 3 becomes 15.
            _gameItems.Where(x => x.State == _names.CoinsStateId)
                .ForEach(x => x.UpdateValue(x.Value * multiplier));

            _cts = cts;
        }

        public async Task PlayGameAsync()
        {
            // Static states are set first so each item shows its prize before the field appears.
            SetAllPrizes();
            await ShowGameFieldAsync();
            await WaitAsync(_config.DelayBeforeStart);
            await HideNotWinItemsAsunc();
            await ShowLastPrizesAsync();
            await WaitAsync(_config.DelayBeforeWin);
            ShowWinAnimations();
            PrizeShowed?.Invoke();
            await WaitAsync(_config.DelayBeforeHide);
            // The board resets itself after the delay unless the token was cancelled.
            Hide();
        } 

        public void Hide()
        {
            // After cancellation the reset is skipped and scene states stay as they are.
            if (_cts.IsCancellationRequested)
            {
                return;
            }

            _title.PostStateMachineEvent(DefaultStateName);
            _field.PostStateMachineEvent(DefaultStateName);
            _gameItems.ForEach(x => x.Reset());
        }
        #endregion

        #region Game logic
        /// <summary>
        /// Builds the board. Fixed variants are copied in order. The win item is either matched
        /// among them or appended. Random remaining variants are then added until ItemCount is
        /// reached, e.g. six fixed plus an appended coins win plus two random coins give nine. One
        /// non-win item is flagged IsLast as the decoy. Each item gets a random distinct Index and
        /// is bound to the field child named by ItemPattern with that index.
        /// </summary>
        private List<Slot197PrizeItem> GetGameItems()
        {
            var result = new List<Slot197PrizeItem>();
            var variantsQueue = new Queue<Slot197PrizeItem>(_variants);

            for (var i = 0; i < _config.FixedItemCount; i++)
            {
                // Dequeue throws if FixedItemCount exceeds the twelve variants.
                var variant = variantsQueue.Dequeue();
                result.Add(new Slot197PrizeItem(variant.State, variant.Value));
            }

            // Matches by State and Value, so a fixed jackpot or free-spins entry can itself be the
            // prize instead of another item being added.
            var willReceiveItem = result.FirstOrDefault(x => x.State == _winItem.State && x.Value == _winItem.Value);

            if (willReceiveItem != null)
            {
                willReceiveItem.IsWin = true;
                willReceiveItem.IsLast = true;
            }
            else
            {
                result.Add(_winItem);
            }

            // Only variants not taken as fixed are candidates; sorting on random keys shuffles
            // them.
            var shuffledVariants = variantsQueue.OrderBy(x=>_random.Next()).ToList();

            foreach (var item in shuffledVariants)
            {
                if (result.Count >= _config.ItemCount)
                {
                    break;
                }

                result.Add(new Slot197PrizeItem(item.State, item.Value));
            }

            // Taking Last of a randomly ordered sequence picks one random non-win item as the
            // decoy; this throws if every item is a win.
            result.Where(x=>!x.IsWin)
                .OrderBy(x => _random.Next())
                .Last().IsLast = true;

            // A random permutation of 0 to Count-1, so each item gets a unique slot index.
            var indexes = Enumerable.Range(0, result.Count)
                .OrderBy(x => _random.Next())
                .ToList();

            for (var i = 0; i < result.Count; i++)
            {
                result[i].Index = indexes[i];
            }

            foreach (var item in result)
            {
                var itemObject = _field.FindById(string.Format(_names.ItemPattern, item.Index));
                item.BindSceneObject(itemObject, _names);
            }

            // Sorting by Index makes list position match slot number.
            return result.OrderBy(x => x.Index).ToList();
        }

        private void SetAllPrizes()
        {
            foreach (var item in _gameItems)
            {
                item.SetStatic();
            }
        }

        private Task ShowGameFieldAsync()
        {
            return _field.PostStateMachineEventAsync("show");
        }

        private async Task HideNotWinItemsAsunc()
        {
            // Every item except the win and the decoy, hidden in random order.
            var notWinIndexes = _gameItems.Where(x => !x.IsLast)
                .Select(x => x.Index)
                .OrderBy(x => _random.Next())
                .ToList();

            for (var i = 0; i < notWinIndexes.Count; i++)
            {
                var index = notWinIndexes[i];

                _gameItems.First(x => x.Index == index).Hide();

                // The delay grows with position, so hides slow down toward the end.
                var delay = GetHideDelayForIndex(i, notWinIndexes.Count);

                await WaitAsync(delay);
            }
        }

        private int GetHideDelayForIndex(int current, int max)
        {
            // Linear from MinHideDelay toward MaxHideDelay. With 300, 1000 and seven items, step 0
            // waits 300 and step 6 waits 700*6/7+300 = 900. The maximum is never reached because
            // current stays below max. Max is never zero, since the loop only runs when there are
            // items.
            return (int) ((_config.MaxHideDelay - _config.MinHideDelay) * ((double) (current)) / max + _config.MinHideDelay);
        }

        private async Task ShowLastPrizesAsync()
        {
            // The win and the decoy, in board order.
            var lastItems = _gameItems.Where(x => x.IsLast).ToList();

            foreach (var lastItem in lastItems)
            {
                lastItem.SetLast();
                await WaitAsync(_config.DelayBetweenLast);
            }
        }

        private void ShowWinAnimations()
        {
            // The decoy is removed so only the win stays highlighted.
            _gameItems.First(x => x.IsLast && !x.IsWin).Hide();
            var winItem = _gameItems.First(x => x.IsWin);

            // The title changes only for minor, major or grand wins.
            ShowTitleAnimation(winItem.State);

            winItem.SetWin();
        }

        private void ShowTitleAnimation(string state)
        {
            if (IsJackpot(state))
            {
                _title.PostStateMachineEvent(_names.JackpotTitleStateId);
            }
        }

        private bool IsJackpot(string state)
        {
            return state == _names.MinorStateId || state == _names.MajorStateId || state == _names.GrandStateId;
        }

        public Task WaitAsync(int duration)
        {
            return GameTimer.Wait(duration, _scene.Game.FramePulse, _cts.Token);
        }
        #endregion
    }
}
