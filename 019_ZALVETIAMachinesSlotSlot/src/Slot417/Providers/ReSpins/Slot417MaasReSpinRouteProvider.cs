/*
 * Converts a respin reply into the shared spin model. It also rewrites the grid for display: blank
 * icons are replaced through a random-icon modifier drawing on the dimmed icon pools, and a second
 * modifier dims inactive extra-respin positions based on the retrigger payload. Missing counters
 * become zero, and win lines are converted only when combinations exist. Award-zone, checkpoint,
 * prize-pool and personal-jackpot data are delegated to their providers.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.ReelNetAPI.Model;
using ZALVETIA.Machines.Shared.Maas.Providers;
using ZALVETIA.Machines.Shared.Slot.AwardZone.Providers;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.PersonalJackpotModule.Providers;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.IconEnumerator;
using ZALVETIA.Machines.Slot.Slot.Slot417.Api.Dto.ReSpin;
using ZALVETIA.Machines.Slot.Slot.Slot417.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot417.Features.AwardZone.Icons;
using ZALVETIA.Machines.Slot.Slot.Slot417.Model;
using Evtero.Ext;
using Line = ReelsEngine.BaseGame.ReelNetAPI.Line;

namespace ZALVETIA.Machines.Slot.Slot.Slot417.Providers.ReSpins;

public class Slot417MaasReSpinRouteProvider : IProvider<Slot417MaasReSpinResponse, Slot417MaasSpinModel>
{
    private readonly ViewReelsProvider _reelsProvider;
    private readonly WinLinesProvider _winLinesProvider;
    private readonly AwardZoneProvider _awardZoneProvider;
    private readonly AwardZoneCheckpointsProvider _awardZoneCheckpointsProvider;
    private readonly PersonalJackpotPrizePoolProvider _personalJackpotPrizePoolProvider;
    private readonly PersonalJackpotProvider _personalJackpotProvider;
    private readonly Slot417MainConfig _mainConfig;

    public Slot417MaasReSpinRouteProvider(ViewReelsProvider reelsProvider, WinLinesProvider winLinesProvider,
        AwardZoneProvider awardZoneProvider, PersonalJackpotPrizePoolProvider personalJackpotPrizePoolProvider,
        PersonalJackpotProvider personalJackpotProvider, AwardZoneCheckpointsProvider awardZoneCheckpointsProvider,
        Slot417MainConfig mainConfig)
    {
        _reelsProvider = reelsProvider;
        _winLinesProvider = winLinesProvider;
        _awardZoneProvider = awardZoneProvider;
        _personalJackpotPrizePoolProvider = personalJackpotPrizePoolProvider;
        _personalJackpotProvider = personalJackpotProvider;
        _awardZoneCheckpointsProvider = awardZoneCheckpointsProvider;
        _mainConfig = mainConfig;
    }

    /// <summary>
    /// Same pattern as the free-spin provider: a new model is filled by Map.
    /// </summary>
    public Slot417MaasSpinModel ConvertObject(Slot417MaasReSpinResponse obj)
    {
        var target = new Slot417MaasSpinModel();
        Map(obj, target);
        return target;
    }
    
    public void Map(Slot417MaasReSpinResponse source, Slot417MaasSpinModel target)
    {
        target.NextRoute = source.Route.Next;
        // The modifiers run in order after transposing. The replacement modifier gets a list
        // holding only the blank icon id, together with the union of the dimmed regular and dimmed
        // wild icon ids (Union drops duplicates). The dimming modifier then sees the
        // already-replaced grid, and it receives a null retrigger value when Combinations is null.
        target.ViewReels = _reelsProvider.ConvertObject(source.GameField)
            .Transpose()
            .ApplyModifier(new ReplacePoolIconsWithRandomIconViewReelsModifier(
                new List<int> { _mainConfig.Icons.BlankIcon },
                _mainConfig.Icons.DimmedRegularIcons.Union(_mainConfig.Icons.DimmedWildIcons).ToList())
            )
            .ApplyModifier(new Slot417DimInactiveExtraRespinViewReelsModifier(_mainConfig,
                source.Combinations?.Payload.ReSpinReTrigger)
            );
        // Unlike the free-spin provider, WinAmount comes from WinInfo rather than from the
        // accumulated win.
        target.WinAmount = source.WinInfo.WinAmount;
        target.MysteryIcon = source.MysteryIcon;
        target.FreeSpinAccumulatedWin = source.AccumulatedWin?.Value ?? 0;
        target.WinType = source.WinType.WinType.ParseValuedEnum(ExtraWinType.Normal);
        target.WinInfo = source.WinInfo;
        target.WinLines = new List<Line>();
        // The respin total and the free-spin total are kept separately, each falling back to 0.
        target.ReSpinAccumulatedWin = source.ReSpinAccumulatedWin?.Value ?? 0;
        target.CurrentFreeSpinCount = source.FreeSpins?.CurrentFreeSpinAmount ?? 0;
        target.TotalFreeSpinCount = source.FreeSpins?.TotalFreeSpinAmount ?? 0;
        // Example: with no FreeSpins block the total falls back to 0, giving false. A block with
        // TotalFreeSpinAmount 10 gives true, and a block with 0 gives false.
        target.IsAnyFreeSpins = source.FreeSpins != null && target.TotalFreeSpinCount > 0;

        if (source.UserBalance != null)
        {
            target.BalanceInCoins = source.UserBalance.BalanceInCoins;
        }

        if (source.Combinations != null)
        {
            // As in the free-spin provider, ReelCount is written into the source DTO before
            // conversion, so it is taken from the modified grid's outer count.
            source.Combinations.ReelCount = target.ViewReels.Count;
            target.WinLines = _winLinesProvider.ConvertObject(source.Combinations);
            target.Combinations = source.Combinations;
        }

        target.Respins = source.Respins;
        target.AwardZone = _awardZoneProvider.ConvertObject(source.AwardZone);
        // Checkpoints are mapped only for respins; the free-spin provider has no such field.
        target.AwardZoneCheckpoints = _awardZoneCheckpointsProvider.ConvertObject(source.AwardZoneCheckpoints);
        target.PrizePools = _personalJackpotPrizePoolProvider.ConvertObject(source.PrizePools);
        target.PersonalJackpot = _personalJackpotProvider.ConvertObject(source.PersonalJackpot);
    }
}
