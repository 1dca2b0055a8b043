/*
 * Maps a free-spin server response onto the shared Slot424 spin model and hands reels, win lines,
 * ways counts, milestones and multipliers to injected converters. Map fills a target supplied by
 * the caller, so any field it leaves unassigned keeps its earlier value; ConvertObject maps into a
 * new model. Missing optional sections become zero or empty collections, or leave their fields
 * untouched.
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
using ZALVETIA.Machines.Slot.Slot.Slot424.Api.Dto.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot424.Model;
using ZALVETIA.Machines.Slot.Slot.Slot424.Providers.BoostFeature;
using Evtero.Ext;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.Providers.FreeSpins
{
    public class Slot424MaasFreeSpinRouteProvider : IProvider<Slot424MaasFreeSpinResponse, Slot424MaasSpinModel>
    {
        private readonly ViewReelsProvider _reelsProvider;
        private readonly WinLinesProvider _winLinesProvider;
        private readonly WaysCountConvertor _waysCountConvertor;
        private readonly MilestoneStateProvider _milestoneProvider;
        private readonly MilestoneUpdateProvider _milestoneUpdateProvider;
        private readonly Slot424MultiplierConvertor _multiplierConvertor;

        public Slot424MaasFreeSpinRouteProvider(
            ViewReelsProvider reelsProvider, 
            WinLinesProvider winLinesProvider, 
            WaysCountConvertor waysCountConvertor, 
            MilestoneStateProvider milestoneProvider, 
            Slot424MultiplierConvertor multiplierConvertor,
            MilestoneUpdateProvider milestoneUpdateProvider)
        {
            _reelsProvider = reelsProvider;
            _winLinesProvider = winLinesProvider;
            _waysCountConvertor = waysCountConvertor;
            _milestoneProvider = milestoneProvider;
            _multiplierConvertor = multiplierConvertor;
            _milestoneUpdateProvider = milestoneUpdateProvider;
        }

        public Slot424MaasSpinModel ConvertObject(Slot424MaasFreeSpinResponse obj)
        {
            var model = new Slot424MaasSpinModel();

            Map(obj, model);

            return model;
        }

        public void Map(Slot424MaasFreeSpinResponse source, Slot424MaasSpinModel target)
        {
            // Route, WinInfo and WinType are read without null checks, so the response must carry
            // them.
            target.NextRoute = source.Route.Next;

            // After Transpose the outer list is taken as one entry per reel: its Count becomes the
            // combinations' reel count, and the multiplier lookup indexes it reel first.
            target.ViewReels = _reelsProvider.ConvertObject(source.GameField).Transpose();

            target.WinAmount = source.WinInfo.WinAmount;
            target.WinType = source.WinType.WinType.ParseValuedEnum(ExtraWinType.None);
            // A missing free-spin, accumulated-win or won section maps to 0 instead of keeping the
            // earlier value.
            target.CurrentFreeSpinCount = source.FreeSpins?.CurrentFreeSpinAmount ?? 0;
            target.TotalFreeSpinCount = source.FreeSpins?.TotalFreeSpinAmount ?? 0;
            target.FreeSpinAccumulatedWin = source.AccumulatedWin?.Value ?? 0;
            target.NewFreeSpinCount = source.FreeSpinWon?.Amount ?? 0;
            // Defaulting to an empty list keeps WinLines non-null when the response has no
            // combinations.
            target.WinLines = new List<Line>();

            if (source.Combinations != null)
            {
                // This writes into the source DTO, so mapping changes the caller's response
                // object.
                source.Combinations.ReelCount = target.ViewReels.Count;
                target.WinLines = _winLinesProvider.ConvertObject(source.Combinations);
            }

            // Without a balance section, BalanceInCoins keeps whatever value the target already
            // held.
            if (source.UserBalance != null)
            {
                target.BalanceInCoins = source.UserBalance.BalanceInCoins;
            }

            target.RespinsWon = source.RespinsWon;

            // Only the first respin counter is used; the respin fields stay untouched when there
            // is no counter.
            if (source.ReSpins != null && !source.ReSpins.Counters.IsNullOrEmpty())
            {
                var counter = source.ReSpins.Counters.ElementAt(0);
                target.ReSpinCount = counter.CurrentAmount;
                target.ReSpinTotalAmount = counter.TotalAmount;
            }

            target.WaysCountInfoModel = _waysCountConvertor.Convert(source?.WayCountsInfo);
            // A missing milestone section is replaced with an empty dictionary, so both milestone
            // converters always receive one.
            target.MilestonesModel = _milestoneProvider.ConvertObject(new MilestonesDto
            {
                Milestones = source.Milestones ?? new Dictionary<string, MilestoneItem>()
            });
            target.MilestonesUpdateModel = _milestoneUpdateProvider.ConvertObject(new MilestonesUpdateDto
            {
                MilestonesUpdate = source.MilestonesUpdate ?? new Dictionary<string, MilestoneUpdateDto>()
            });
            target.InstantWin = source.InstantWin;
            // This must run after ViewReels is set, because each multiplier's icon is looked up in
            // those reels.
            target.BoostFeatureModel = _multiplierConvertor.Convert(source.BoostFeature, target.ViewReels);
        }
    }
}
