/*
 * At the end of re-spins, sets the free-spins and multiplier counters to their starting values
 * from the current response, plays the counters' reveal animation and waits the configured delay.
 * It then walks the sticky icons on the grid one at a time, showing each icon's value, flying it
 * to the matching counter and adding it to that counter's total. `_counterValues` holds the
 * running totals shared by these steps. `PlayEndRespinsAsync` rebuilds it before anything reads
 * it, so the private methods must only run from there.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot455.Features.Respins
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using ZALVETIA.Machines.Core.ReelNetAPI;
    using ZALVETIA.Machines.Shared.Slot.Components.StickyIcons;
    using ZALVETIA.Machines.Slot.Slot.Slot455.Configs;
    using ZALVETIA.Machines.Slot.Slot.Slot455.Features.Respins.Counter;
    using ZALVETIA.Machines.Slot.Slot.Slot455.Features.Respins.EndReSpinsFlyElements;
    using ZALVETIA.Machines.Slot.Slot.Slot455.Features.Respins.Helper;
    using ZALVETIA.Machines.Slot.Slot.Slot455.Features.Respins.StickyIcons;
    using ZALVETIA.Machines.Slot.Slot.Slot455.Model;
    using ZALVETIA.Machines.Slot.Slot.Slot455.Model.Respins;
    using Evtero;
    using Evtero.Ext;
    using Slots.Common.Helpers;

    public class Slot455ReSpinsEndController
    {
        private readonly Slot455ReSpinEndFlowConfig _reSpinEndFlowConfig;
        private readonly Slot455FlyController _flyController;
        private readonly Slot455CountersRevealController _revealController;
        private readonly IStickyIconController _stickyIconController;
        private readonly IResponseProvider<Slot455MaasSpinModel> _responseProvider;
        /// <summary>
        /// Maps each scatter type to its counter. Only FreeSpins and Multiplier are keys, so an
        /// icon with any other scatter type is skipped during the reveal.
        /// </summary>
        private readonly Dictionary<Slot455ScatterType, Slot455AccumulatorCounterController> _counterControllers;
        /// <summary>
        /// Running totals per scatter type, replaced on every `PlayEndRespinsAsync` call. It stays
        /// null until the first call, so indexing it before then throws.
        /// </summary>
        private Dictionary<Slot455ScatterType, int> _counterValues;

        public Slot455ReSpinsEndController(
            Slot455AccumulatorCounterController fsIndicatorController,
            Slot455AccumulatorCounterController multiplierIndicatorController,
            Slot455CountersRevealController revealController,
            IStickyIconController stickyIconController,
            Slot455FlyController flyController,
            IResponseProvider<Slot455MaasSpinModel> responseProvider,
            Slot455ReSpinEndFlowConfig reSpinEndFlowConfig)
        {
            _revealController = revealController;
            _stickyIconController = stickyIconController;
            _flyController = flyController;
            _responseProvider = responseProvider;
            _reSpinEndFlowConfig = reSpinEndFlowConfig;
            _counterControllers = new Dictionary<Slot455ScatterType, Slot455AccumulatorCounterController>
            {
                { Slot455ScatterType.FreeSpins, fsIndicatorController },
                { Slot455ScatterType.Multiplier, multiplierIndicatorController },
            };
        }

        public async Task PlayEndRespinsAsync(CancellationToken token)
        {
            // Must run first: the indicator loop below and every later counter update index into
            // `_counterValues`.
            this.InitializeCounters();
            foreach (var counterKey in _counterControllers.Keys)
            {
                // Shows each starting value through `UpdateIndicator` before the reveal animation,
                // formatted with the configured multiplier format.
                _counterControllers[counterKey].UpdateIndicator(Slot455ValueTextHelper.GetValueText(counterKey, _counterValues[counterKey], _reSpinEndFlowConfig.MultiplierFormat));
            }

            await _revealController.ShowAnimationAsync(token);
            // `Task.Delay` throws `TaskCanceledException` if the token is cancelled, so no sticky
            // icons are revealed in that case.
            await Task.Delay(_reSpinEndFlowConfig.RevealDelay, token);
            await this.RevealStickyIconsAsync(token);
        }

        private void InitializeCounters()
        {
            _counterValues = new Dictionary<Slot455ScatterType, int>
            {
                { Slot455ScatterType.FreeSpins, _responseProvider.Current.FreeSpinsInitialValueData.InitialFsAmount },
                { Slot455ScatterType.Multiplier, _responseProvider.Current.FreeSpinsInitialValueData.InitialMultiplier },
            };
        }

        private async Task RevealStickyIconsAsync(CancellationToken token)
        {
            var stickyIconControllers = _stickyIconController.GetIcons<Slot455StickyIcon>();
            // With no sticky icons the counters keep their starting values.
            if (stickyIconControllers.IsNullOrEmpty())
            {
                return;
            }

            var orderedStickyIcons = this.OrderStickyIcons(stickyIconControllers);
            foreach (var stickyIcon in orderedStickyIcons)
            {
                // Cancellation stops the walk between icons without throwing, and the counters
                // keep the totals added so far.
                if (token.IsCancellationRequested)
                {
                    break;
                }

                // An icon whose position has no value entry in the response gets no value
                // animation, no fly and no count.
                if (!_responseProvider.Current.IconValues.TryGetValue(stickyIcon.CurrentPosition, out var iconValueData))
                {
                    continue;
                }

                if (!_counterControllers.ContainsKey(iconValueData.ScatterType))
                {
                    continue;
                }

                // Any type other than Multiplier can only be FreeSpins here, because of the key
                // check above.
                var showFormattedValueIconTask = iconValueData.ScatterType == Slot455ScatterType.Multiplier
                    ? stickyIcon.ShowMultiplierAsync(iconValueData.FormatedValue, token)
                    : stickyIcon.ShowFreeSpinsAsync(iconValueData.FormatedValue, token);

                // Each step is awaited in turn, so every icon finishes showing, flying and
                // counting before the next one starts.
                await showFormattedValueIconTask;

                await _flyController.FlyToCounterAsync(iconValueData.FormatedValue, iconValueData.ScatterType, stickyIcon.TransformModel.Position, token);

                await this.UpdateCountersAync(iconValueData, token);
            }
        }

        /// <summary>
        /// Builds a point for every grid cell, with the reel index as X and the line index as Y. It
        /// sorts the points by line and then by reel, and maps each cell to the first icon at it.
        /// For 2 reels of 3 lines the order is (0,0),(1,0),(0,1),(1,1),(0,2),(1,2). Icons on no
        /// grid cell are dropped, and if two icons share a cell only the first is kept.
        /// </summary>
        private List<Slot455StickyIcon> OrderStickyIcons(IList<Slot455StickyIcon> stickyIcons)
        {
            return _responseProvider.Current.ViewReels
                .SelectMany((reel, reelId) => reel.Select((line, lineId) => new Point(reelId, lineId)))
                .OrderBy(pos => pos.Y)
                .ThenBy(pos => pos.X)
                .Select(position => stickyIcons.FirstOrDefault(icon => icon.CurrentPosition.Equals(position)))
                .Where(icon => icon != null)
                .ToList();
        }

        private Task UpdateCountersAync(Slot455IconValueModel data, CancellationToken token)
        {
            // Adds the icon value to the running total. For example, a starting multiplier of 2
            // and an icon value of 3 give 5, which is formatted and passed to the counter.
            _counterValues[data.ScatterType] += data.Value;

            return _counterControllers[data.ScatterType].AddNewValueToCounterAsync(Slot455ValueTextHelper.GetValueText(data.ScatterType, _counterValues[data.ScatterType], _reSpinEndFlowConfig.MultiplierFormat), token);
        }
    }
}
