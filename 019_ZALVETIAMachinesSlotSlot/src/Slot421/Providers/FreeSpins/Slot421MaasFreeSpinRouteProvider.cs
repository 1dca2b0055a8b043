/*
 * Converts a free-spin response DTO into the spin model, handing each part to a dedicated
 * provider: reels, win lines, wheel bonus, belt awards, nudge and milestones. Absent optional
 * sections become zero, an empty list, null or an empty milestone dictionary. Route, GameField,
 * WinInfo and WinType are read directly, so they must be present.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.ReelNetAPI.Model;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.Milestone.Milestone;
using ZALVETIA.Machines.Shared.Maas.Providers;
using ZALVETIA.Machines.Slot.Slot.Slot421.Api.Dto.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot421.Model;
using ZALVETIA.Machines.Slot.Slot.Slot421.Providers.PrizeBar;
using Evtero.Ext;
using Line = ReelsEngine.BaseGame.ReelNetAPI.Line;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.Providers.FreeSpins;

/// <summary>
/// This class has dependencies to lots of other providers, do not reuse this class
/// </summary>

public class Slot421MaasFreeSpinRouteProvider : IProvider<Slot421MaasFreeSpinResponse, Slot421MaasSpinModel>
{
    private readonly ViewReelsProvider _reelsProvider;
    private readonly WinLinesProvider _winLinesProvider;
    private readonly Slot421PrizeBarBeltConfigProvider _prizeBarBeltConfigProvider;
    private readonly Slot421BonusProvider _bonusProvider;
    private readonly Slot421NudgeProvider _nudgeProvider;
    private readonly MilestoneStateProvider _milestoneProvider;
    
    public Slot421MaasFreeSpinRouteProvider(ViewReelsProvider reelsProvider, WinLinesProvider winLinesProvider, Slot421BonusProvider bonusProvider,
        Slot421PrizeBarBeltConfigProvider prizeBarBeltConfigProvider, Slot421NudgeProvider nudgeProvider, MilestoneStateProvider milestoneProvider)
    {
        _reelsProvider = reelsProvider;
        _winLinesProvider = winLinesProvider;
        _bonusProvider = bonusProvider;
        _prizeBarBeltConfigProvider = prizeBarBeltConfigProvider;
        _nudgeProvider = nudgeProvider;
        _milestoneProvider = milestoneProvider;
    }

    public Slot421MaasSpinModel ConvertObject(Slot421MaasFreeSpinResponse obj)
    {
        var model = new Slot421MaasSpinModel();
        Map(obj, model);
        return model;
    }
    
    public void Map(Slot421MaasFreeSpinResponse source, Slot421MaasSpinModel target)
    {
        target.NextRoute = source.Route.Next;
        // Reels are transposed after conversion, and the Count of the result is used below as the
        // reel count for win lines.
        target.ViewReels = _reelsProvider.ConvertObject(source.GameField).Transpose();
        target.WinAmount = source.WinInfo.WinAmount;
        target.WinType = source.WinType.WinType.ParseValuedEnum<ExtraWinType>();
        target.CurrentFreeSpinCount = source.FreeSpins?.CurrentFreeSpinAmount ?? 0;
        target.TotalFreeSpinCount = source.FreeSpins?.TotalFreeSpinAmount ?? 0;
        target.FreeSpinAccumulatedWin = source.AccumulatedWin?.Value ?? 0;
        target.NewFreeSpinCount = source.FreeSpinWon?.Amount ?? 0;
        // A missing mode maps to enum value 0.
        target.FreeSpinMode = (Slot421FreeSpinModeEnum) (source.FreeSpinMode?.ModeId ?? 0);
        // Default empty list, so WinLines is never null when the response has no combinations.
        target.WinLines = new List<Line>();

        if (source.Combinations != null)
        {
            // Writes the reel count into the source DTO, and it must be set before the win-line
            // conversion on the next line reads it.
            source.Combinations.ReelCount = target.ViewReels.Count;
            target.WinLines = _winLinesProvider.ConvertObject(source.Combinations);
        }

        // Balance and Wheel are left untouched when absent, so a reused target keeps its earlier
        // values for them.
        if (source.UserBalance != null)
        {
            target.BalanceInCoins = source.UserBalance.BalanceInCoins;
        }

        if (source.InitializedWheel != null)
        {
            target.Wheel = _bonusProvider.Convert(source.InitializedWheel.Wheel);
        }
        
        target.AverageBet = source.AvgBet?.AvgBet ?? 0;
        target.Bet = source.Bet?.Value ?? 0;
        target.BgBeltsByBet = source.BgBeltsByBet;
        target.FsBeltsByBet = source.FsBeltByBet;
        target.BeltAwards = _prizeBarBeltConfigProvider.ConvertAwards(source.BeltAwards);
        // Nudge becomes null rather than a default object when the response has none.
        target.ReelToNudge = source.ReelToNudge != null ? _nudgeProvider.ConvertObject(source.ReelToNudge) : null;
        // Absent milestones become an empty dictionary, so the milestone converter always receives
        // a non-null map.
        target.MilestonesModel = _milestoneProvider.ConvertObject(new MilestonesDto
        {
            Milestones = source.Milestones ?? new Dictionary<string, MilestoneItem>(),
        });
    }
}
