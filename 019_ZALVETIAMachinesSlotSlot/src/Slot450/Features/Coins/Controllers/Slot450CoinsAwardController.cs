/*
 * Plays the award sequence for the coins in the current spin response. It sorts the coin
 * replacements by reel then row, sets the mystery icon at those positions, fills each coin's
 * sticky UI with price and multiplier, and queues a jackpot popup for jackpot coins. One parallel
 * action then runs every coin's show-and-win series and clears the frame sticky icons; jackpot
 * popups follow unless fast spin is on. A final parallel action hides the coins and restores the
 * reel icons, after which all sticky icons are removed.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Popups.Jackpot.Data;
using ZALVETIA.Machines.Shared.Popups.Jackpot;
using ZALVETIA.Machines.Shared.Slot.Components.StickyIcons;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Slot.Slot450.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot450.Features.Coins.UI;
using ZALVETIA.Machines.Slot.Slot.Slot450.Features.Frames.Sticky.Controllers;
using ZALVETIA.Machines.Slot.Slot.Slot450.Model;
using ZALVETIA.Machines.Slot.Slot.Slot450.Model.Coins;
using ZALVETIA.Machines.Slot.Slot.Slot450.Providers.Coins;
using ZALVETIA.Machines.Core.Conditions;
using Core.Utils;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Ext;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Features.Coins.Controllers
{
    public class Slot450CoinsAwardController : ISlot450CoinsAwardController
    {
        /// <summary>
        /// Pause after the show step and after the win step of each coin, so each coin series runs
        /// at least twice this value beyond its animations.
        /// </summary>
        private const int CoinAnimationDelay = 500;

        private readonly IResponseProvider<Slot450MaasSpinModel> _responseProvider;
        private readonly ISlot450CoinDataProvider _coinDataProvider;
        private readonly IStickyIconController _stickyIconController;
        private readonly IFramePulse _framePulse;
        private readonly ISlot450StickyIconController _framesStickyIconController;
        private readonly ISlot450CoinReplacementController _coinReplacementController;
        private readonly Slot450MainConfig _config;
        private readonly JackpotPopupDataQueue _jackpotPopupDataQueue;
        private readonly IJackpotPopupProcessor _jackpotPopupProcessor;
        private readonly ICondition _isFastSpinCondition;
        public Slot450CoinsAwardController(IResponseProvider<Slot450MaasSpinModel> responseProvider,
                                           ISlot450CoinDataProvider coinDataProvider,
                                           IStickyIconController stickyIconController,
                                           IFramePulse framePulse,
                                           ISlot450StickyIconController framesStickyIconController,
                                           ISlot450CoinReplacementController coinReplacementController,
                                           Slot450MainConfig config,
                                           JackpotPopupDataQueue jackpotPopupDataQueue,
                                           IJackpotPopupProcessor jackpotPopupProcessor,
                                           IConditionProvider conditionProvider)
        {
            _responseProvider = responseProvider;
            _coinDataProvider = coinDataProvider;
            _stickyIconController = stickyIconController;
            _framePulse = framePulse;
            _framesStickyIconController = framesStickyIconController;
            _coinReplacementController = coinReplacementController;
            _config = config;
            _jackpotPopupDataQueue = jackpotPopupDataQueue;
            _jackpotPopupProcessor = jackpotPopupProcessor;
            // Fetched once by name and checked after the coin animations to decide whether popups
            // are processed.
            _isFastSpinCondition = conditionProvider.GetCondition<ICondition>("IsFastSpinEnabled");
        }

        public async Task AwardCoinsAsync(CancellationToken token)
        {
            // Current itself must not be null here; sorting by X then Y fixes the order in which
            // popups are queued and coin actions are built.
            var coinReplacements = _responseProvider.Current.CoinIconReplacements?
                .OrderBy(x => x.Position.X)
                .ThenBy(x => x.Position.Y)
                .ToList();

            // A null or empty list ends the method before any icon or UI is touched.
            if (coinReplacements == null || !coinReplacements.Any()) return;

            var coinActions = new List<AbstractIntervalAction>();
            var removeCoinActions = new List<AbstractIntervalAction>();
            // Every replacement position shows the mystery icon while the coins animate;
            // ReplaceIconsToInitial in the final step puts the view-reel icons back.
            _coinReplacementController.ReplaceIconsWithIconId(_config.Icons.MysteryIconId);
            foreach (var coinReplacement in coinReplacements)
            {
                var coinData = _coinDataProvider.GetCoinData(coinReplacement.ToIconId, coinReplacement.Position);

                // The UI is found at the position the coin data reports, not at the replacement's
                // position.
                var coinUiControl = _stickyIconController.GetIcon<Slot450CoinUiControl>(coinData.CurrentPosition);
                coinUiControl.SetCoinPrice(coinData.Price);
                coinUiControl.SetCoinMultiplier(coinData.Multiplier);

                if (coinData.IsJackpot)
                {
                    // The popup amount is price times multiplier; price 50 with multiplier 4 gives
                    // 200. Popups are only queued here and processed after the coin animations.
                    _jackpotPopupDataQueue.Put(new JackpotPopupDto(_config.JackpotsConfig.GetJackpotId(coinData.JackpotType),
                                                               coinData.Multiplier,
                                                               coinData.Price * coinData.Multiplier, null));
                }

                // Each coin runs show, pause, win, pause in series, with jackpot coins using their
                // jackpot-type variants.
                coinActions.Add(coinData.IsJackpot
                                    ? new SeriesAction(coinUiControl.ShowCoinJackpotAward(coinData.JackpotType),
                                                       new DelayAction(CoinAnimationDelay),
                                                       coinUiControl.WinCoinJackpotAction(coinData.JackpotType),
                                                       new DelayAction(CoinAnimationDelay))
                                    : new SeriesAction(coinUiControl.ShowCoinAward(),
                                                       new DelayAction(CoinAnimationDelay),
                                                       coinUiControl.WinCoinPrizeAction(),
                                                       new DelayAction(CoinAnimationDelay)));

                // The matching hide action is collected separately so all coins hide together in
                // the final step.
                removeCoinActions.Add(coinData.IsJackpot ? coinUiControl.HideCoinJackpotAward(coinData.JackpotType) : coinUiControl.HideCoinAward());
            }

            // Added to the parallel list, the frame icon removal runs alongside the coin series
            // rather than after them.
            coinActions.Add(new FuncIntervalAction(() => _framesStickyIconController.RemoveIconsByPositions(coinReplacements.Select(x => x.Position).ToList())));
            removeCoinActions.Add(new FuncIntervalAction(() => _coinReplacementController.ReplaceIconsToInitial()));

            await _framePulse.StartActionSafeAsync(new ParallelInterval(coinActions), token).WithCancellation(token);

            // With fast spin on, queued popups are not processed by this method.
            if (!_isFastSpinCondition.IsSatisfied())
            {
            await _jackpotPopupProcessor.ProcessAllJackpotPopupsAsync(token);
            }

            // Hiding coins and restoring the initial icons run in parallel, and only after both
            // finish are all sticky icons removed.
            await _framePulse.StartActionSafeAsync(
                new SeriesAction(new ParallelInterval(removeCoinActions), new FuncIntervalAction(() => _stickyIconController.RemoveIcons())), token).WithCancellation(token);
        }
    }
}
