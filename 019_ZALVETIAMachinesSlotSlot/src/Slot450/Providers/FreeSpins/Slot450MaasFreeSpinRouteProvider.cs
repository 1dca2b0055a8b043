/*
 * Maps a free-spin route response onto the spin model. Reels are converted and then transposed.
 * Counts and wins fall back to 0 when their sections are missing. Each optional section
 * (combinations, balance, per-bet frames, free-spin frames, coin awards, coin icon replacements)
 * is handed to its own provider only when present, and otherwise its target property is left
 * unassigned. Coin icons found on the transposed reels become initial coins worth 0. Milestones
 * always get a model. ConvertObject makes a new model and fills it through Map.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Maas.Providers;
using ZALVETIA.Machines.Slot.Slot.Slot450.Api.Dto.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot450.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot450.Model;
using ZALVETIA.Machines.Slot.Slot.Slot450.Model.Coins;
using ZALVETIA.Machines.Slot.Slot.Slot450.Providers.Coins;
using ZALVETIA.Machines.Slot.Slot.Slot450.Providers.Frames;
using Evtero.Ext;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Providers.FreeSpins;

public class Slot450MaasFreeSpinRouteProvider : IProvider<Slot450MaasFreeSpinResponse, Slot450MaasSpinModel>
{
    private readonly ViewReelsProvider _reelsProvider;
    private readonly WinLinesProvider _winLinesProvider;
    private readonly ISlot450FrameProvider _frameProvider;
    private readonly ISlot450CoinReplacementsProvider _mysteryIconProvider;
    private readonly Slot450MainConfig _config;
    private readonly ISlot450CoinsAwardProvider _coinsAwardProvider;
    private readonly MilestoneStateProvider _milestoneProvider;

    public Slot450MaasFreeSpinRouteProvider(
        ViewReelsProvider reelsProvider,
        WinLinesProvider winLinesProvider,
        ISlot450FrameProvider frameProvider,
        ISlot450CoinReplacementsProvider mysteryIconProvider,
        Slot450MainConfig config,
        ISlot450CoinsAwardProvider coinsAwardProvider,
        MilestoneStateProvider milestoneProvider
    )
    {
        _reelsProvider = reelsProvider;
        _winLinesProvider = winLinesProvider;
        _frameProvider = frameProvider;
        _mysteryIconProvider = mysteryIconProvider;
        _config = config;
        _coinsAwardProvider = coinsAwardProvider;
        _milestoneProvider = milestoneProvider;
    }

    public Slot450MaasSpinModel ConvertObject(Slot450MaasFreeSpinResponse obj)
    {
        var target = new Slot450MaasSpinModel();
        Map(obj, target);
        return target;
    }

    public void Map(Slot450MaasFreeSpinResponse source, Slot450MaasSpinModel target)
    {
        // Route, GameField and WinType are read without null checks, so the response must contain
        // them.
        target.NextRoute = source.Route.Next;
        // The transposed grid is used everywhere after this point: its Count becomes ReelCount for
        // win lines, and coin positions are searched on it.
        target.ViewReels = _reelsProvider.ConvertObject(source.GameField).Transpose();
        // A reply without AccumulatedWin gives a win of 0, as in the guarded read below.
        target.WinAmount = source.AccumulatedWin?.Value ?? 0;
        // The win type string is parsed into ExtraWinType through ParseValuedEnum.
        target.WinType = Evtero.Ext.EnumExtensions.ParseValuedEnum<ExtraWinType>(source.WinType.WinType);
        target.CurrentFreeSpinCount = source.FreeSpins?.CurrentFreeSpinAmount ?? 0;
        target.TotalFreeSpinCount = source.FreeSpins?.TotalFreeSpinAmount ?? 0;
        // WinAmount and FreeSpinAccumulatedWin both come from AccumulatedWin. An accumulated win
        // of 500 puts 500 in both.
        target.FreeSpinAccumulatedWin = source.AccumulatedWin?.Value ?? 0;
        // A value above 0 here later sets IsScatter on the outgoing response.
        target.NewFreeSpinCount = source.FreeSpinWon?.Amount ?? 0;

        // WinLines starts as an empty list, so a reply without Combinations still yields a
        // non-null list.
        target.WinLines = new();

        if (source.Combinations != null)
        {
            // ReelCount is written onto the response object itself before the win-line provider
            // reads it.
            source.Combinations.ReelCount = target.ViewReels.Count;
            target.WinLines = _winLinesProvider.ConvertObject(source.Combinations);
        }


        if (source.UserBalance != null)
        {
            target.BalanceInCoins = source.UserBalance.BalanceInCoins;
        }

        if (source.FramesByBetInfo != null)
        {
            target.FramesByBetUpdate = _frameProvider.Convert(source.FramesByBetInfo);
        }

        if (source.FramesFreeSpins != null)
        {
            target.FramesFreeSpins = _frameProvider.ConvertFreeSpins(source.FramesFreeSpins);
        }

        if (source.CoinsAward != null)
        {
            target.CoinsAward = _coinsAwardProvider.Convert(source.CoinsAward);
        }

        // Find returns the cells holding the coin icon. Each cell becomes a coin at (Reel, Line)
        // with value 0, so two coin icons give two zero-valued coins. With no coin icons,
        // InitialCoins stays unassigned.
        if (target.ViewReels.Find(_config.CoinsConfig.CoinId).Any())
        {
            target.InitialCoins = target.ViewReels
                                        .Find(_config.CoinsConfig.CoinId)
                                        .Select(x => new Slot450CoinModel(new Evtero.Point(x.Reel, x.Line), 0))
                                        .ToList();
        }

        if (source.CoinIconReplacement != null)
        {
            target.CoinIconReplacements = _mysteryIconProvider.Convert(source.CoinIconReplacement);
        }

        // A missing Milestones map is replaced by an empty dictionary, so the milestone provider
        // always gets an input.
        target.MilestonesModel = _milestoneProvider.ConvertObject(new()
        {
            Milestones = source.Milestones ?? new Dictionary<string, ZALVETIA.Machines.Shared.Maas.Api.Dto.Milestone.Milestone.MilestoneItem>(),
        });

        // AverageBet is 0 when the reply has no AvgBet section.
        target.AverageBet = source.AvgBet?.AvgBet ?? 0;
    }
}
