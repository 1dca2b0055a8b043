/*
 * Owns the list of cart UIs and sequences data updates and moves on them. Initialization fills the
 * position cache, creates carts from the mode's belt config, applies their prize states and then
 * starts their idle animations at random offsets. An update refreshes the cache, gives the
 * positions to the factory and the carts, and rebuilds the cart states. A move first applies any
 * update requested through UpdateData, then animates the bar and rotates the cache. The
 * _prizeBarMoving flag blocks updates while a move runs.
 */
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Slot.Slot421;
using ZALVETIA.Machines.Slot.Slot.Slot421.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot421.Model;
using System;
using System.Collections.Generic;
using Slots.Common.Helpers;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Slot.Slot.Slot421.Providers.PrizeBar;
using Evtero;
using Evtero.Ext;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Slots.Common.Managers;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.PrizeBar
{
    public class Slot421PrizeBarController
    {
        /// <summary>
        /// Exclusive bound passed to Random.Next, so each cart waits between 0 and 499 units of
        /// DelayAction before idling.
        /// </summary>
        private const int IdleMaxDelay = 500;

        /// <summary>
        /// Null until InitializeCartsAsync finishes; the other methods assume it is set.
        /// </summary>
        private List<Slot421CartUi> _carts;

        private readonly Slot421CartsFactory _cartsFactory;
        private readonly Slot421BeltConfigByGameModeProvider _beltConfigByGameModeProvider;
        private readonly IFramePulse _framePulse;
        private readonly Random _random;
        private readonly Slot421PrizeBarCacheIdsProvider _prizeBarCacheIdsProvider;
        private readonly Slot421PrizeBarMoveController _prizeBarMoveController;
        private readonly Slot421PrizeBarDataStateController _prizeBarDataStateController;

        private bool _prizeBarMoving;
        /// <summary>
        /// Set by UpdateData and cleared in the finally of UpdateSpinCartsPrizesAsync, including on
        /// early return and on cancellation.
        /// </summary>
        private bool _updateData;

        public Slot421PrizeBarController(
            Slot421BeltConfigByGameModeProvider beltConfigByGameModeProvider,
            Slot421CartsFactory cartsFactory,
            IFramePulse framePulse,
            Slot421PrizeBarCacheIdsProvider prizeBarCacheIdsProvider,
            Slot421PrizeBarMoveController prizeBarMoveController,
            Slot421PrizeBarDataStateController prizeBarDataStateController)
        {
            _beltConfigByGameModeProvider = beltConfigByGameModeProvider;
            _cartsFactory = cartsFactory;
            _framePulse = framePulse;
            _prizeBarCacheIdsProvider = prizeBarCacheIdsProvider;
            _prizeBarMoveController = prizeBarMoveController;
            _prizeBarDataStateController = prizeBarDataStateController;
            _random = new Random();
        }

        public async Task InitializeCartsAsync(CancellationToken token)
        {
            // The cache is filled before the carts are created, so PozitionIndexes exists for the
            // later updates.
            _prizeBarCacheIdsProvider.InitializePrizesIdsCache();

            _carts = await _cartsFactory.CreateCartsAsync(_beltConfigByGameModeProvider.GetBeltConfigByMode(), token);

            // Data states are applied and awaited before the idle animations start.
            await _framePulse.StartActionAsync(_prizeBarDataStateController.SetCartsDataActions(_carts), token).WithCancellation(token);
            await _framePulse.StartActionAsync(SetCartsIdleRandomlyAsync(), token).WithCancellation(token);
        }

        public void UpdateData()
        {
            _updateData = true;
        }

        public async Task UpdateSpinCartsPrizesAsync(CancellationToken token)
        {
            try
            {
                if (_prizeBarMoving)
                {
                    // The finally block still clears _updateData, so an update requested during a
                    // move is dropped, not deferred.
                    return;
                }

                _prizeBarCacheIdsProvider.UpdateCachedPrizesIds();

                _cartsFactory.UpdateCartsPositionIds(_prizeBarCacheIdsProvider.PozitionIndexes);

                // Assigns by index up to the shorter of the two lists: 6 positions and 5 carts
                // assign the first 5, and with fewer positions the extra carts keep their old
                // index.
                for(int i = 0; i < _prizeBarCacheIdsProvider.PozitionIndexes.Count; i++)
                {
                    if (i < _carts.Count)
                    {
                        _carts[i].PositionIndex = _prizeBarCacheIdsProvider.PozitionIndexes[i];
                    }
                }

                await _framePulse.StartActionAsync(_prizeBarDataStateController.SetCartsDataActions(_carts), token).WithCancellation(token);
            }
            finally
            {
                _updateData = false;
            }
        }

        public async Task MovePrizeBarAsync(CancellationToken token)
        {
            // Applied before _prizeBarMoving is set, because the update would return early once
            // the flag is true.
            if (_updateData)
            {
                await UpdateSpinCartsPrizesAsync(token);
            }

            _prizeBarMoving = true;

            try
            {
                // The cache is refreshed again here, even right after the update above.
                _prizeBarCacheIdsProvider.UpdateCachedPrizesIds();

                await _prizeBarMoveController.MovePrizeBarAsync(_carts, token);
                // The rotation runs only after the move animation completes; a cancelled move leaves
                // the order unrotated.
                _prizeBarCacheIdsProvider.MoveDataToLeft();
            }
            finally
            {
                _prizeBarMoving = false;
            }
        }

        public async Task MoveCartsFromTunnelAsync(CancellationToken token)
        {
            // Refreshes the prizes first, then runs the tunnel move on the same carts.
            await UpdateSpinCartsPrizesAsync(token);       
            await _prizeBarMoveController.MoveFromTunnelAsync(_carts, token);
        }

        public void HideCarts()
        {
            _prizeBarMoveController.HideCarts(_carts);
        }

        public AbstractIntervalAction GetCartAwardAnimation(int position)
        {
            // Indexes the cart list by its order in the list, not by PositionIndex; an index
            // outside the list throws.
            return _carts[position].AwardAnimation();
        }

        private AbstractIntervalAction SetCartsIdleRandomlyAsync()
        {
            // Each cart gets its own delay followed by ToIdleState. All of them run in parallel,
            // so the carts start idling out of step.
            var idleActions = new List<AbstractIntervalAction>();
            foreach (var t in _carts)
            {
                var delay = _random.Next(0, IdleMaxDelay);
                idleActions.Add(
                    new SeriesAction(
                        new DelayAction(delay),
                        new FuncIntervalAction(t.ToIdleState, true)));
            }

            return new ParallelInterval(idleActions);
        }
    }
}
