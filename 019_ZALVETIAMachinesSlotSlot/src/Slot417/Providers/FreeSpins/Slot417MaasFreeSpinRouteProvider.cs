/*
 * Converts a free-spin reply into the shared spin model that the rest of the machine reads. It
 * transposes the grid, substitutes zero for missing counters and wins, and converts win lines only
 * when combinations are present. Award-zone, prize-pool and personal-jackpot data are handed to
 * their own injected providers. ConvertObject builds a fresh model, while Map fills an existing
 * one.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.ReelNetAPI.Model;
using ZALVETIA.Machines.Shared.Maas.Providers;
using ZALVETIA.Machines.Shared.Slot.AwardZone.Providers;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.PersonalJackpotModule.Providers;
using ZALVETIA.Machines.Slot.Slot.Slot417.Api.Dto.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot417.Model;
using Evtero.Ext;
using Line = ReelsEngine.BaseGame.ReelNetAPI.Line;

namespace ZALVETIA.Machines.Slot.Slot.Slot417.Providers.FreeSpins;

public class Slot417MaasFreeSpinRouteProvider : IProvider<Slot417MaasFreeSpinResponse, Slot417MaasSpinModel>
{
    private readonly ViewReelsProvider _reelsProvider;
    private readonly WinLinesProvider _winLinesProvider;
    private readonly PersonalJackpotPrizePoolProvider _personalJackpotPrizePoolProvider;
    private readonly PersonalJackpotProvider _personalJackpotProvider;
    private readonly AwardZoneProvider _awardZoneProvider;

    public Slot417MaasFreeSpinRouteProvider(ViewReelsProvider reelsProvider, WinLinesProvider winLinesProvider,
        PersonalJackpotPrizePoolProvider personalJackpotPrizePoolProvider, AwardZoneProvider awardZoneProvider,
        PersonalJackpotProvider personalJackpotProvider)
    {
        _reelsProvider = reelsProvider;
        _winLinesProvider = winLinesProvider;
        _personalJackpotPrizePoolProvider = personalJackpotPrizePoolProvider;
        _awardZoneProvider = awardZoneProvider;
        _personalJackpotProvider = personalJackpotProvider;
    }
    
    /// <summary>
    /// Builds an empty model and fills it through Map, so both entry points produce the same
    /// result.
    /// </summary>
    public Slot417MaasSpinModel ConvertObject(Slot417MaasFreeSpinResponse obj)
    {
        var target = new Slot417MaasSpinModel();
        Map(obj, target);
        return target;
    }

    public void Map(Slot417MaasFreeSpinResponse source, Slot417MaasSpinModel target)
    {
        target.NextRoute = source.Route.Next;
        // The grid is converted first because the win-line step below reads its outer count.
        target.ViewReels = _reelsProvider.ConvertObject(source.GameField).Transpose();
        // AccumulatedWin may be absent from a reply, as the next lines also allow for.
        target.WinAmount = source.AccumulatedWin?.Value ?? 0;
        target.WinInfo = source.WinInfo;
        // Normal is passed to the parse as the fallback value.
        target.WinType = source.WinType.WinType.ParseValuedEnum(ExtraWinType.Normal);
        target.CurrentFreeSpinCount = source.FreeSpins?.CurrentFreeSpinAmount ?? 0;
        target.TotalFreeSpinCount = source.FreeSpins?.TotalFreeSpinAmount ?? 0;
        // Fed from the same AccumulatedWin field as WinAmount, so the two are always equal here.
        target.FreeSpinAccumulatedWin = source.AccumulatedWin?.Value ?? 0;
        target.NewFreeSpinCount = source.FreeSpinWon?.Amount ?? 0;
        // Starts as an empty list, so WinLines is never null even when the reply has no
        // combinations.
        target.WinLines = new List<Line>();

        if (source.Combinations != null)
        {
            // Writes the transposed grid's outer count into the source DTO before that same object
            // is converted. This means the reply object is changed by Map.
            source.Combinations.ReelCount = target.ViewReels.Count;
            target.WinLines = _winLinesProvider.ConvertObject(source.Combinations);
            target.Combinations = source.Combinations;
        }

        // Without a balance in the reply, BalanceInCoins keeps whatever the target already held.
        if (source.UserBalance != null)
        {
            target.BalanceInCoins = source.UserBalance.BalanceInCoins;
        }

        target.RespinsWon = source.RespinsWon;
        target.AwardZone = _awardZoneProvider.ConvertObject(source.AwardZone);
        target.PrizePools = _personalJackpotPrizePoolProvider.ConvertObject(source.PrizePools);
        target.PersonalJackpot = _personalJackpotProvider.ConvertObject(source.PersonalJackpot);
    }
}
