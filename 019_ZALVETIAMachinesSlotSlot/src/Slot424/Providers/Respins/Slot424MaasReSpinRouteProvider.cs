/*
 * Maps a respin server response onto the shared Slot424 spin model, in the same shape as the
 * free-spin and spin mappers but with the respin fields added. Besides filling the target, Map
 * passes newly sticky icon positions to the injected sticky-icon holder, so mapping has an effect
 * beyond the returned model. Map writes into a target supplied by the caller and leaves unassigned
 * fields as they were.
 */
using System.Collections.Generic;
using Line = ReelsEngine.BaseGame.ReelNetAPI.Line;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.ReelNetAPI.Model;
using ZALVETIA.Machines.Shared.Maas.Providers;
using ZALVETIA.Machines.Shared.Slot.MegaWays.Api;
using ZALVETIA.Machines.Slot.Slot.Slot355.Providers.Sticky;
using ZALVETIA.Machines.Slot.Slot.Slot424.Api.Dto.ReSpin;
using ZALVETIA.Machines.Slot.Slot.Slot424.Model;
using ZALVETIA.Machines.Slot.Slot.Slot424.Providers.BoostFeature;
using ZALVETIA.Machines.Slot.Slot.Slot424.Respins;
using Evtero.Ext;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.Providers.Respins
{
    public class Slot424MaasReSpinRouteProvider : IProvider<Slot424MaasReSpinResponse, Slot424MaasSpinModel>
    {
        private readonly ViewReelsProvider _reelsProvider;
        private readonly WinLinesProvider _winLinesProvider;
        private readonly WaysCountConvertor _waysCountConvertor;
        private readonly Slot355NewStickyIconsProvider _stickyIconsProvider;
        private readonly Slot424RespinStickyIconsHolder _stickyIconsHolder;
        private readonly Slot424MultiplierConvertor _multiplierConvertor;
        private readonly MilestoneStateProvider _milestoneProvider;
        
        public Slot424MaasReSpinRouteProvider(
            WaysCountConvertor waysCountConvertor, 
            ViewReelsProvider reelsProvider, 
            WinLinesProvider winLinesProvider, 
            Slot355NewStickyIconsProvider stickyIconsProvider, 
            Slot424RespinStickyIconsHolder stickyIconsHolder,
            Slot424MultiplierConvertor multiplierConvertor,
            MilestoneStateProvider milestoneProvider)
        {
            _waysCountConvertor = waysCountConvertor;
            _reelsProvider = reelsProvider;
            _winLinesProvider = winLinesProvider;
            _stickyIconsProvider = stickyIconsProvider;
            _stickyIconsHolder = stickyIconsHolder;
            _multiplierConvertor = multiplierConvertor;
            _milestoneProvider = milestoneProvider;
        }

        public Slot424MaasSpinModel ConvertObject(Slot424MaasReSpinResponse obj)
        {
            var model = new Slot424MaasSpinModel();

            Map(obj, model);

            return model;
        }

        public void Map(Slot424MaasReSpinResponse source, Slot424MaasSpinModel target)
        {
            // Route, WinInfo and WinType are read without null checks, so the response must carry
            // them.
            target.NextRoute = source.Route.Next;

            target.ViewReels = _reelsProvider.ConvertObject(source.GameField).Transpose();

            target.WinAmount = source.WinInfo.WinAmount;
            // Reset to 0 on every map, so a reused target does not carry over an earlier
            // collapsing win.
            target.CollapsingWinAmount = 0;
            target.FreeSpinAccumulatedWin = source.AccumulatedWin?.Value ?? 0;
            target.WinType = source.WinType.WinType.ParseValuedEnum(ExtraWinType.None);
            // An empty list keeps WinLines non-null when there are no combinations.
            target.WinLines = new List<Line>();
            target.ReSpinAccumulatedWin = source.ReSpinAccumulatedWin;
            target.CurrentFreeSpinCount = source.FreeSpins?.CurrentFreeSpinAmount ?? 0;
            target.TotalFreeSpinCount = source.FreeSpins?.TotalFreeSpinAmount ?? 0;
            // True only when a free-spin section exists and its total is above 0; for example, a
            // section with a total of 0 gives false.
            target.IsAnyFreeSpins = source.FreeSpins != null && target.TotalFreeSpinCount > 0;
            
            // The converted positions go to the holder on each call, so mapping the same response
            // twice hands them over twice.
            if (source.NewStickyIcons != null)
            {
                target.NewStickyIcons = _stickyIconsProvider.ConvertObject(source.NewStickyIcons);
                _stickyIconsHolder.AddStickyIconsRange(target.NewStickyIcons.Positions);
            }

            // Without a balance section, BalanceInCoins keeps the target's earlier value.
            if (source.UserBalance != null)
            {
                target.BalanceInCoins = source.UserBalance.BalanceInCoins;
            }

            if (source.Combinations != null)
            {
                // The Count of the transposed reel list is written into the source combinations
                // before conversion, which changes the caller's DTO.
                source.Combinations.ReelCount = target.ViewReels.Count;
                target.WinLines = _winLinesProvider.ConvertObject(source.Combinations);
            }
            
            target.Respins = source.Respins;
            target.SocialJackpot = source.SocialJackpot;
            target.WaysCountInfoModel = _waysCountConvertor.Convert(source.WayCountsInfo);
            // Runs after ViewReels is set, because multiplier icons are read from those reels,
            // indexed reel first.
            target.BoostFeatureModel = _multiplierConvertor.Convert(source.BoostFeature, target.ViewReels);
            // A missing milestone section becomes an empty dictionary, so the converter always
            // gets one. Unlike the spin and free-spin mappers, this mapper sets no milestone
            // update model.
            target.MilestonesModel = _milestoneProvider.ConvertObject(new Shared.Maas.Api.Dto.Milestone.Milestone.MilestonesDto
            {
                Milestones = source.Milestones ?? new Dictionary<string, Shared.Maas.Api.Dto.Milestone.Milestone.MilestoneItem>()
            });
        }
    }
}
