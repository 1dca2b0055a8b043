/*
 * Plays the coin animations of a spin from the current server response. ProcessCoinsAsync collects
 * the frame points for the current bet, or for free spins, and keeps the initial coins that sit on
 * them. It then asks the duplication controller for their neighbours and plays each priority
 * level's coin jumps as one batch before moving to the next level. ProcessStaticCoinsAsync sticks
 * a coin icon at each awarded position, shows each replacement's price, multiplier or jackpot,
 * clears the frame icons at those positions, updates the win and removes all sticky coin icons.
 * Both methods read the spin response from the response provider and run their animations through
 * the frame pulse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.ReelNetAPI.Model;
using ZALVETIA.Machines.Managers;
using ZALVETIA.Machines.Shared.Managers;
using ZALVETIA.Machines.Shared.Slot.Components.StickyIcons;
using ZALVETIA.Machines.Shared.Slot.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot450.Features.Coins.Controllers;
using ZALVETIA.Machines.Slot.Slot.Slot450.Features.Coins.UI;
using ZALVETIA.Machines.Slot.Slot.Slot450.Features.Frames.Sticky.Controllers;
using ZALVETIA.Machines.Slot.Slot.Slot450.Model;
using ZALVETIA.Machines.Slot.Slot.Slot450.Model.Coins;
using ZALVETIA.Machines.Slot.Slot.Slot450.Model.Frames;
using ZALVETIA.Machines.Slot.Slot.Slot450.Providers.Coins;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Ext;
using Slots.Common;
using Slots.Common.StagesBase;
using static Core.Utils.TaskExtensions;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Features.Coins.Processors
{
    public class Slot450CoinsProcessor : ISlot450CoinsProcessor
    {
        private readonly IResponseProvider<Slot450MaasSpinModel> _responseProvider;
        /// <summary>
        /// Fallback source for frame data when the spin response, or its frame field, is null.
        /// </summary>
        private readonly IResponseProvider<Slot450MaasStartGameModel> _startGameResponseProvider;
        private readonly ISlot450CoinDuplicationController _duplicationController;
        /// <summary>
        /// Its FeatureValue is the bet that selects which bet-keyed frame set applies.
        /// </summary>
        private readonly GameFeatureManager _betManager;
        /// <summary>
        /// Holds the coin icons that both methods stick, reuse, animate and remove.
        /// </summary>
        private readonly IStickyIconController _stickyIconController;
        private readonly IFramePulse _framePulse;
        private readonly ISlot450CoinDataProvider _coinDataProvider;
        /// <summary>
        /// Separate controller from which the frame icons at coin replacement positions are
        /// removed.
        /// </summary>
        private readonly ISlot450StickyIconController _framesStickyIconController;
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// Supplies the current stage's cancellation token for the cleanup that runs after a
        /// cancelled coin run.
        /// </summary>
        private readonly IStageHolder _stageHolder;

        public Slot450CoinsProcessor(
            IResponseProvider<Slot450MaasSpinModel> responseProvider,
            IResponseProvider<Slot450MaasStartGameModel> startGameResponseProvider,
            ISlot450CoinDuplicationController duplicationController,
            GameFeatureManager betManager,
            IStickyIconController stickyIconController,
            IFramePulse framePulse,
            ISlot450CoinDataProvider coinDataProvider,
            ISlot450StickyIconController framesStickyIconController,
            IEventAggregator eventAggregator,
            IStageHolder stageHolder)
        {
            _responseProvider = responseProvider;
            _startGameResponseProvider = startGameResponseProvider;
            _duplicationController = duplicationController;
            _betManager = betManager;
            _stickyIconController = stickyIconController;
            _framePulse = framePulse;
            _coinDataProvider = coinDataProvider;
            _framesStickyIconController = framesStickyIconController;
            _eventAggregator = eventAggregator;
            _stageHolder = stageHolder;
        }

        /// <summary>
        /// A cancellation inside the run is caught rather than rethrown, and the frame icons at the
        /// replacement positions are removed instead; isFreeSpin picks the free-spin frame set over
        /// the bet-keyed one.
        /// </summary>
        public async Task ProcessCoinsAsync(CancellationToken token, bool isFreeSpin = false)
        {
            try
            {
                // The spin response wins whenever its value is not null, so an empty spin list is
                // used even when start-game data exists.
                var framesByBetInfo = _responseProvider.Current?.FramesByBetUpdate ??
                                      _startGameResponseProvider.Current?.FramesByBet;
                var framesFreeSpins = _responseProvider.Current?.FramesFreeSpins ??
                                      _startGameResponseProvider.Current?.FramesFreeSpins;

                // Each frame gives its own position plus its upgrade's position if it has one, so
                // a frame at (1,2) upgraded at (1,3) yields both points. Outside free spins only
                // frames whose bet is within 1 of the feature value count: with a feature value of
                // 3, a bet of 2.5 matches (difference 0.5) but a bet of 4 does not (difference
                // exactly 1).
                var iconsToStick =
                    isFreeSpin ? framesFreeSpins?.FramesUpdate?.SelectMany(frame =>
                        new List<Point> { frame.Position }.Concat(
                            frame.Upgrades == null ? new List<Point>() : new List<Point> { frame.Upgrades.Position }))
                        .ToList() : framesByBetInfo?.Where(x =>
                            Math.Abs(x.Bet - _betManager.FeatureValue) < 1)
                        .SelectMany(x => x.FramesInfo).SelectMany(frame =>
                            new List<Point> { frame.Position }.Concat(
                                frame.Upgrades == null ? new List<Point>() : new List<Point>
                                    { frame.Upgrades.Position })).ToList();

                // A coin is kept only when its X and Y both equal some frame point; null
                // InitialCoins leaves coins null, and null frame points leave it empty.
                var coins = _responseProvider.Current?.InitialCoins
                    ?.Where(coin => iconsToStick != null && iconsToStick.Any(x =>
                        x.X == coin.Position.X && x.Y == coin.Position.Y)).ToList();

                if (coins != null && coins.Any() && iconsToStick != null && iconsToStick.Any())
                {
                    // GenerateNeighbours runs before GetUniqueNeighbours with the same inputs, and
                    // the Priority and Neighbours of that result drive the loop below.
                    _duplicationController.GenerateNeighbours(coins, iconsToStick);
                    var uniqueNeighbours = _duplicationController.GetUniqueNeighbours(coins, iconsToStick);
                    var maxPriority = uniqueNeighbours.Max(x => x.Priority);

                    var actions = new List<AbstractIntervalAction>();
                    var removeCoinActions = new List<AbstractIntervalAction>();

                    // Levels play in ascending order from 0 and each is awaited before the next; a
                    // level with no coins still starts an empty batch, and negative priorities are
                    // never visited.
                    for (var i = 0; i <= maxPriority; i++)
                    {
                        var coinsByPriority = uniqueNeighbours.Where(x => x.Priority == i);

                        foreach (var coin in coinsByPriority)
                        {
                            Slot450CoinUiControl icon;

                            // An icon already stuck at the position is reused; otherwise a new
                            // coin icon is stuck and awaited.
                            if (_stickyIconController.IsExists(coin.Position))
                            {
                                icon = _stickyIconController.GetIcon<Slot450CoinUiControl>(coin.Position);
                            }
                            else
                            {
                                icon = await _stickyIconController.StickAsync<Slot450CoinUiControl>(string.Empty,
                                    coin.Position, token);
                            }

                            // A coin without neighbours stays stuck but adds no jump action.
                            if (coin.Neighbours == null || !coin.Neighbours.Any())
                            {
                                continue;
                            }

                            foreach (var iconToStick in coin.Neighbours)
                            {
                                // Neighbours that already hold a sticky icon get no orientation.
                                if (_stickyIconController.IsExists(iconToStick))
                                {
                                    continue;
                                }

                                // The orientation is derived from the coin's position relative to
                                // the neighbour, and every remaining neighbour enables its own
                                // orientation on the same icon.
                                var orientation =
                                    Slot450RhombusOrientationCalculator.GetOrientation(coin.Position, iconToStick);
                                icon.EnableCoinOrientation(orientation);
                            }

                            actions.Add(icon.JumpAction());
                        }

                        // All jumps of this level form one parallel group, which is wrapped in a
                        // series and awaited; the lists are cleared afterwards so the next level
                        // plays only its own jumps.
                        var parallelIntervalAction = new ParallelInterval(actions);
                        removeCoinActions.Add(parallelIntervalAction);
                        await _framePulse.StartActionSafeAsync(new SeriesAction(removeCoinActions), token)
                            .WithCancellation(token);

                        removeCoinActions.Clear();
                        actions.Clear();
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // The incoming token may already be cancelled, so the cleanup runs under the
                // current stage's token instead.
                var stageToken = _stageHolder.CurrentStage.StageCancellationToken;
                
                // If the response has no replacements this is null and there is nothing to clear.
                var coinReplacements = _responseProvider.Current.CoinIconReplacements
                    ?.OrderBy(x => x.Position.X)
                    .ThenBy(x => x.Position.Y)
                    .ToList();

                if (coinReplacements is null)
                    return;

                await _framePulse.StartActionSafeAsync(
                        new FuncIntervalAction(() =>
                        {
                            _framesStickyIconController.RemoveIconsByPositions(
                                coinReplacements.Select(x => x.Position).ToList());
                        }),
                        stageToken)
                    .WithCancellation(stageToken);
            }
        }

        /// <summary>
        /// The finally block removes all coin sticky icons on every exit, including a null award
        /// list, a cancellation or an exception; on the full path the series' last action removes
        /// them once more.
        /// </summary>
        public async Task ProcessStaticCoinsAsync(CancellationToken token)
        {
            try
            {
                var actions = new List<Task>();

                var awardCoins = _responseProvider.Current.CoinsAward;

                if (awardCoins is null)
                    return;

                foreach (var coin in awardCoins)
                {
                    foreach (var positions in coin.Positions)
                    {
                        // One icon is stuck per position across all awards, and all are started
                        // together and awaited with Task.WhenAll, so every coin exists before any
                        // replacement data is applied.
                        actions.Add(_stickyIconController.StickAsync<Slot450CoinUiControl>(string.Empty, positions,
                            token));
                    }
                }

                await Task.WhenAll(actions);
                
                // Ordering by X then Y fixes the order in which the show and hide actions are
                // built.
                var coinReplacements = _responseProvider.Current.CoinIconReplacements
                    ?.OrderBy(x => x.Position.X)
                    .ThenBy(x => x.Position.Y)
                    .ToList();

                if (coinReplacements is null || !coinReplacements.Any())
                    return;

                var coinActions = new List<AbstractIntervalAction>();
                var removeCoinActions = new List<AbstractIntervalAction>();

                foreach (var coinReplacement in coinReplacements)
                {
                    // Coin data is looked up by the target icon id and position, and the icon is
                    // fetched at the data's CurrentPosition rather than at the replacement
                    // position.
                    var coinData = _coinDataProvider.GetCoinData(coinReplacement.ToIconId,
                        coinReplacement.Position);
                    var icon = _stickyIconController.GetIcon<Slot450CoinUiControl>(coinData.CurrentPosition);
                    icon.SetCoinPrice(coinData.Price);
                    icon.SetCoinMultiplier(coinData.Multiplier);
                    // Jackpot coins show, and later hide, their jackpot-type award, while the
                    // others use the plain award; shows and hides go into separate groups.
                    coinActions.Add(coinData.IsJackpot
                        ? new SeriesAction(icon.ShowStaticCoinJackpotAward(coinData.JackpotType))
                        : new SeriesAction(icon.ShowStaticCoinAward()));
                    removeCoinActions.Add(coinData.IsJackpot
                        ? icon.HideCoinJackpotAward(coinData.JackpotType)
                        : icon.HideCoinAward());
                }

                // Frame icon removal and the win update join the same parallel group as the award
                // shows instead of being placed after them.
                coinActions.Add(new FuncIntervalAction(() =>
                {
                    _framesStickyIconController.RemoveIconsByPositions(
                        coinReplacements.Select(x => x.Position).ToList());
                }));

                coinActions.Add(new FuncIntervalAction(() =>
                {
                    // The returned task is not awaited inside the action, so the series does not
                    // wait for the message to be delivered.
                    _eventAggregator.SendMessageAsync(
                        new DefaultUpdateWinEvent(_responseProvider.Current
                            .WinAmount));
                }));

                // Playback order is the parallel shows together with frame removal and the win
                // update, then all hides together, then removal of every coin sticky icon.
                await _framePulse.StartActionSafeAsync(new SeriesAction(new ParallelInterval(coinActions),
                        new ParallelInterval(removeCoinActions),
                        new FuncIntervalAction(() => { _stickyIconController.RemoveIcons(); })),
                    token).WithCancellation(token);
            }
            finally
            {
                _stickyIconController.RemoveIcons();
            }
        }
    }
}
