/*
 * Maps a base-game spin response onto the Slot424 spin model, filling reels, wins, balance, bets,
 * free-spin and respin counters, ways counts, milestones, multipliers and sticky icons through
 * injected converters. Unlike the free-spin and respin mappers, it reads UserBalance without a
 * guard and converts combinations even when they are absent. Map writes into a target supplied by
 * the caller, and the sticky-icon step also updates the shared holder.
 */
using System.Collections.Generic;
using System.Linq;
using Line = ReelsEngine.BaseGame.ReelNetAPI.Line;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.ReelNetAPI.Model;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.Milestone.Milestone;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.Milestone.MilestoneUpdate;
using ZALVETIA.Machines.Shared.Maas.Providers;
using ZALVETIA.Machines.Shared.Slot.MegaWays.Api;
using ZALVETIA.Machines.Slot.Slot.Slot355.Providers.Sticky;
using ZALVETIA.Machines.Slot.Slot.Slot424.Api.Dto.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot424.Model;
using ZALVETIA.Machines.Slot.Slot.Slot424.Providers.BoostFeature;
using ZALVETIA.Machines.Slot.Slot.Slot424.Respins;
using Evtero.Ext;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.Providers.Spin
{
    public class Slot424MaasSpinRouteProvider : IProvider<Slot424MaasSpinResponse, Slot424MaasSpinModel>
    {
        private readonly ViewReelsProvider _reelsProvider;
        private readonly MilestoneStateProvider _milestoneProvider;
        private readonly WinLinesProvider _winLinesProvider;
        private readonly WaysCountConvertor _waysCountConvertor;
        private readonly MilestoneUpdateProvider _milestoneUpdateProvider;
        private readonly Slot424MultiplierConvertor _multiplierConvertor;
        private readonly Slot355NewStickyIconsProvider _stickyIconsProvider;
        private readonly Slot424RespinStickyIconsHolder _stickyIconsHolder;

        public Slot424MaasSpinRouteProvider(WaysCountConvertor waysCountConvertor, ViewReelsProvider reelsProvider, MilestoneStateProvider milestoneProvider, Slot424MultiplierConvertor multiplierConvertor, WinLinesProvider winLinesProvider, Slot355NewStickyIconsProvider stickyIconsProvider, Slot424RespinStickyIconsHolder stickyIconsHolder, MilestoneUpdateProvider milestoneUpdateProvider)
        {
            _waysCountConvertor = waysCountConvertor;
            _reelsProvider = reelsProvider;
            _winLinesProvider = winLinesProvider;
            _milestoneProvider = milestoneProvider;
            _multiplierConvertor = multiplierConvertor;
            _stickyIconsProvider = stickyIconsProvider;
            _stickyIconsHolder = stickyIconsHolder;
            _milestoneUpdateProvider = milestoneUpdateProvider;
        }

        public Slot424MaasSpinModel ConvertObject(Slot424MaasSpinResponse obj)
        {
            var model = new Slot424MaasSpinModel();

            Map(obj, model);

            return model;
        }

        public void Map(Slot424MaasSpinResponse source, Slot424MaasSpinModel target)
        {
            // Route, WinInfo, WinType and UserBalance are read without null checks, so a spin
            // response must carry all four.
            target.NextRoute = source.Route.Next;

            // The transposed list is treated as reel first: its Count is the reel count below, and
            // the multiplier lookup indexes it that way.
            target.ViewReels = _reelsProvider.ConvertObject(source.GameField).Transpose();

            if (source.Combinations != null)
            {
                // Writes into the caller's DTO, and must come before the win-line conversion that
                // reads it.
                source.Combinations.ReelCount = target.ViewReels.Count;
            }

            target.MysteryIcon = source.MysteryIcon;
            // Called even when Combinations is null, so that converter alone decides the win lines
            // for a spin without combinations.
            target.WinLines = _winLinesProvider.ConvertObject(source.Combinations);
            target.WinAmount = source.WinInfo.WinAmount;
            target.WinType = source.WinType.WinType.ParseValuedEnum(ExtraWinType.None);
            target.BalanceInCoins = source.UserBalance.BalanceInCoins;
            target.AverageBet = source.AverageBet;
            target.Bet = source.Bet;
            // A missing free-spin or won section maps to 0 instead of keeping the target's earlier
            // value.
            target.CurrentFreeSpinCount = source.FreeSpins?.CurrentFreeSpinAmount ?? 0;
            target.TotalFreeSpinCount = source.FreeSpins?.TotalFreeSpinAmount ?? 0;
            // For example, a free-spin section with a total of 0 gives false, and so does a
            // missing section.
            target.IsAnyFreeSpins = source.FreeSpins != null && target.TotalFreeSpinCount > 0;
            target.NewFreeSpinCount = source.FreeSpinWon?.Amount ?? 0;
            target.RespinsWon = source.RespinsWon;
            target.WaysCountInfoModel = _waysCountConvertor.Convert(source?.WayCountsInfo);
            // A missing milestone section is replaced with an empty dictionary, so both milestone
            // converters always get one.
            target.MilestonesModel = _milestoneProvider.ConvertObject(new MilestonesDto
            { 
                Milestones = source.Milestones ?? new Dictionary<string, MilestoneItem>()
            });
            target.MilestonesUpdateModel = _milestoneUpdateProvider.ConvertObject(new MilestonesUpdateDto
            { 
                MilestonesUpdate = source.MilestonesUpdate ?? new Dictionary<string, MilestoneUpdateDto>()
            });
            target.InstantWin = source.InstantWin;
            // Must follow the ViewReels assignment, because each multiplier's icon is read from
            // those reels.
            target.BoostFeatureModel = _multiplierConvertor.Convert(source.BoostFeature, target.ViewReels);

            // Only the first counter is used; with no counters, the respin fields keep their
            // earlier values.
            if (source.ReSpins != null && !source.ReSpins.Counters.IsNullOrEmpty())
            {
                var counter = source.ReSpins.Counters.ElementAt(0);
                target.ReSpinCount = counter.CurrentAmount;
                target.ReSpinTotalAmount = counter.TotalAmount;
            }

            // Each call hands the converted positions to the shared holder, so mapping the same
            // response twice hands them over twice. NewStickyIcons keeps its earlier value when
            // the section is absent.
            if (source.NewStickyIcons != null)
            {
                target.NewStickyIcons = _stickyIconsProvider.ConvertObject(source.NewStickyIcons);
                _stickyIconsHolder.AddStickyIconsRange(target.NewStickyIcons.Positions);
            }
        }
    }
}
