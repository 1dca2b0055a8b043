/*
 * Turns a free spin response into a Slot451MaasSpinModel. ConvertObject creates an empty model and
 * fills it through Map, which copies the route, reels, wins, free spin counts, balance, milestones
 * and personal jackpot, handing the nested parts to the injected providers. The reels are
 * transposed first. Jackpot icon positions are then recorded, and those icons are replaced by the
 * scatter config's jackpot icon, so the grid carries only the replacement icon while JackpotIcons
 * keeps where the originals were. Missing optional blocks fall back to zero, an empty list or an
 * empty dictionary.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Maas;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.Milestone.Milestone;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.Milestone.MilestoneUpdate;
using ZALVETIA.Machines.Shared.Maas.Providers;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.PersonalJackpotModule.Providers;
using ZALVETIA.Machines.Slot.Slot.Slot451.Api.Dto.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot451.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot451.Model;
using ZALVETIA.Machines.Slot.Slot.Slot451.Wheel;
using Evtero.Ext;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.Providers.FreeSpins
{
    /// <summary>
    /// Provider for free spin route response from Slot451 API.
    /// </summary>
    public class Slot451MaasFreeSpinRouteProvider : IProvider<Slot451MaasFreeSpinResponse, Slot451MaasSpinModel>
    {
        private readonly Slot451WheelDataProvider         _wheelDataProvider;
        private readonly ViewReelsProvider                _reelsProvider;
        private readonly WinLinesProvider                 _winLinesProvider;
        private readonly MilestoneStateProvider           _milestoneProvider;
        private readonly MilestoneUpdateProvider          _milestoneUpdateProvider;
        private readonly PersonalJackpotProvider          _personalJackpotProvider;
        private readonly Slot451ScatterConfig             _scatterConfig;

        public Slot451MaasFreeSpinRouteProvider(
            ViewReelsProvider        reelsProvider,
            WinLinesProvider         winLinesProvider,
            MilestoneStateProvider   milestoneProvider,
            MilestoneUpdateProvider  milestoneUpdateProvider,
            Slot451WheelDataProvider wheelDataProvider,
            PersonalJackpotProvider  personalJackpotProvider,
            Slot451ScatterConfig     scatterConfig
        )
        {
            _reelsProvider            = reelsProvider;
            _winLinesProvider         = winLinesProvider;
            _milestoneProvider        = milestoneProvider;
            _milestoneUpdateProvider  = milestoneUpdateProvider;
            _wheelDataProvider        = wheelDataProvider;
            _personalJackpotProvider  = personalJackpotProvider;
            _scatterConfig            = scatterConfig;
        }

        public Slot451MaasSpinModel ConvertObject(Slot451MaasFreeSpinResponse obj)
        {
            var template = new Slot451MaasSpinModel();
            Map(obj, template);

            return template;
        }

        public void Map(Slot451MaasFreeSpinResponse source, Slot451MaasSpinModel target)
        {
            // Route, GameField and WinType are read without null checks, so the response must
            // carry them.
            target.NextRoute           = source.Route.Next;

            // The transposed grid is what every later step here works on, including the reel count
            // handed to the win lines conversion.
            target.ViewReels           = _reelsProvider.ConvertObject(source.GameField).Transpose();
            // Positions must be collected before ReplaceIcons below, because after the replacement
            // the jackpot icon ids are no longer in the grid. Sorting by reel, then line, orders
            // hits as (0,2), (1,0), (1,1).
            target.JackpotIcons        = target.ViewReels.Find(_wheelDataProvider.GetJackpotIconsId()).OrderBy(i => i.Reel).ThenBy(i => i.Line)
                                                    .ToList();
            target.ViewReels.ReplaceIcons(_wheelDataProvider.GetJackpotIconsId(), _scatterConfig.JackpotIcon);

            // A missing AccumulatedWin gives 0, as in the fallback applied to FreeSpinAccumulatedWin
            // below.
            target.WinAmount           = source.AccumulatedWin?.Value ?? 0;
            // ExtraWinType.None is passed as the fallback value for the parse.
            target.WinType             = source.WinType.WinType.ParseValuedEnum(ExtraWinType.None);

            // A missing FreeSpins or FreeSpinWon block gives a count of 0.
            target.CurrentFreeSpinCount = source.FreeSpins?.CurrentFreeSpinAmount ?? 0;
            target.TotalFreeSpinCount   = source.FreeSpins?.TotalFreeSpinAmount   ?? 0;
            target.FreeSpinAccumulatedWin = source.AccumulatedWin?.Value           ?? 0;
            target.NewFreeSpinCount     = source.FreeSpinWon?.Amount               ?? 0;

            target.FreeSpinsModeId      = source.OrbMode;

            // Starts as an empty list, so the model has WinLines even when the response has no
            // combinations.
            target.WinLines             = new();

            if (source.Combinations != null)
            {
                // The combinations are given the transposed grid's reel count before conversion;
                // this writes into the source object.
                source.Combinations.ReelCount = target.ViewReels.Count;
                target.WinLines = _winLinesProvider.ConvertObject(source.Combinations);
            }

            // Without a balance block, BalanceInCoins is left unset on the new model.
            if (source.UserBalance != null)
            {
                target.BalanceInCoins = source.UserBalance.BalanceInCoins;
            }

            target.RespinsWon = source.RespinsWon;
            // Null milestone maps become empty dictionaries, so both milestone providers always
            // receive a wrapper with a non-null map.
            target.MilestonesModel       = _milestoneProvider.ConvertObject(new MilestonesDto { Milestones = source.Milestones ?? new Dictionary<string, MilestoneItem>() });
            target.MilestonesUpdateModel = _milestoneUpdateProvider.ConvertObject(new MilestonesUpdateDto { MilestonesUpdate = source.MilestonesUpdate ?? new Dictionary<string, MilestoneUpdateDto>() });
            // The personal jackpot block is passed on as it is, even when it is null.
            target.PersonalJackpot       = _personalJackpotProvider.ConvertObject(source.PersonalJackpot);
        }
    }
}
