/*
 * Maps a base-spin route response onto the spin model. Reels are converted and transposed, and the
 * win lines are always produced by the win-line provider. Win, balance, bet, average bet and
 * free-spin counts are copied, with the counts falling back to 0. Per-bet frames, coin awards,
 * coin icon replacements and an initialized wheel are converted only when present. Coin icons on
 * the transposed reels become zero-valued initial coins, and milestones always get a model. Route,
 * GameField, WinInfo, WinType and UserBalance are read directly, so the response must contain
 * them.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Maas.Providers;
using ZALVETIA.Machines.Slot.Slot.Slot450.Api.Dto.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot450.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot450.Model;
using ZALVETIA.Machines.Slot.Slot.Slot450.Model.Coins;
using ZALVETIA.Machines.Slot.Slot.Slot450.Providers.Coins;
using ZALVETIA.Machines.Slot.Slot.Slot450.Providers.Frames;
using ZALVETIA.Machines.Slot.Slot.Slot450.Providers.Wheel;
using Evtero.Ext;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Providers.Spin;

public class Slot450MaasSpinRouteProvider : IProvider<Slot450MaasSpinResponse, Slot450MaasSpinModel>
{
    private readonly ViewReelsProvider _reelsProvider;
    private readonly WinLinesProvider _winLinesProvider;
    private readonly ISlot450FrameProvider _frameProvider;
    private readonly ISlot450CoinsAwardProvider _coinsAwardProvider;
    private readonly Slot450MainConfig _config;
    private readonly ISlot450CoinReplacementsProvider _mysteryIconProvider;
    private readonly Slot450BonusDataProvider _bonusDataProvider;
    private readonly MilestoneStateProvider _milestoneProvider;

    public Slot450MaasSpinRouteProvider(
        ViewReelsProvider reelsProvider,
        WinLinesProvider winLinesProvider,
        ISlot450FrameProvider frameProvider,
        ISlot450CoinsAwardProvider coinsAwardProvider,
        Slot450MainConfig config,
        ISlot450CoinReplacementsProvider mysteryIconProvider,
        Slot450BonusDataProvider bonusDataProvider,
        MilestoneStateProvider milestoneProvider
    )
    {
        _reelsProvider = reelsProvider;
        _winLinesProvider = winLinesProvider;
        _frameProvider = frameProvider;
        _coinsAwardProvider = coinsAwardProvider;
        _config = config;
        _mysteryIconProvider = mysteryIconProvider;
        _bonusDataProvider = bonusDataProvider;
        _milestoneProvider = milestoneProvider;
    }

    public Slot450MaasSpinModel ConvertObject(Slot450MaasSpinResponse obj)
    {
        var target = new Slot450MaasSpinModel();
        Map(obj, target);
        return target;
    }

    public void Map(Slot450MaasSpinResponse source, Slot450MaasSpinModel target)
    {
        target.NextRoute = source.Route.Next;
        // ViewReels must be set before the steps below, because ReelCount and the coin search both
        // read the transposed grid.
        target.ViewReels = _reelsProvider.ConvertObject(source.GameField).Transpose();

        if (source.Combinations != null)
        {
            // ReelCount is set on the response object only when Combinations exists.
            source.Combinations.ReelCount = target.ViewReels.Count;
        }

        // Unlike the free-spin mapping, the provider is called even when Combinations is null, so
        // that provider decides what a missing section yields.
        target.WinLines = _winLinesProvider.ConvertObject(source.Combinations);
        target.WinAmount = source.WinInfo.WinAmount;
        target.WinType = Evtero.Ext.EnumExtensions.ParseValuedEnum<ExtraWinType>(source.WinType.WinType);
        target.BalanceInCoins = source.UserBalance.BalanceInCoins;
        target.AverageBet = source.AvgBet?.AvgBet ?? 0;
        target.Bet = source.Bet;
        target.CurrentFreeSpinCount = source.FreeSpins?.CurrentFreeSpinAmount ?? 0;
        target.TotalFreeSpinCount = source.FreeSpins?.TotalFreeSpinAmount ?? 0;
        // IsAnyFreeSpins needs a FreeSpins section with a positive total. Total 0 gives false and
        // total 8 gives true. It feeds IsBegin when the outgoing response is built.
        target.IsAnyFreeSpins = source.FreeSpins != null && target.TotalFreeSpinCount > 0;
        // NewFreeSpinCount is 0 unless FreeSpinWon is present.
        target.NewFreeSpinCount = source.FreeSpinWon?.Amount ?? 0;

        if (source.FramesByBetInfo != null)
        {
            // Only per-bet frames are mapped here; free-spin frames are not read on this route.
            target.FramesByBetUpdate = _frameProvider.Convert(source.FramesByBetInfo);
        }

        if (source.CoinsAward != null)
        {
            target.CoinsAward = _coinsAwardProvider.Convert(source.CoinsAward);
        }

        if (target.ViewReels.Find(_config.CoinsConfig.CoinId).Any())
        {
            // Each coin-icon cell becomes a coin at (Reel, Line) with value 0. With no coin icons,
            // InitialCoins stays unassigned.
            target.InitialCoins = target.ViewReels
                                        .Find(_config.CoinsConfig.CoinId)
                                        .Select(x => new Slot450CoinModel(new Evtero.Point(x.Reel, x.Line), 0))
                                        .ToList();
        }


        if (source.CoinIconReplacement != null)
        {
            target.CoinIconReplacements = _mysteryIconProvider.Convert(source.CoinIconReplacement);
        }


        // The wheel is set only when the spin starts one. A non-null Wheel later makes IsBonus
        // true on the outgoing response.
        if (source.InitializedWheel != null)
        {
            target.Wheel = _bonusDataProvider.Convert(source.InitializedWheel.Wheel);
        }

        // A missing Milestones map is replaced by an empty dictionary before conversion.
        target.MilestonesModel = _milestoneProvider.ConvertObject(new()
        {
            Milestones = source.Milestones ?? new Dictionary<string, ZALVETIA.Machines.Shared.Maas.Api.Dto.Milestone.Milestone.MilestoneItem>(),
        });
    }
}
