/*
 * Converts the Slot424 start game DTO from the server into the start game model. Most fields are
 * copied, with defaults filled in: a zero bet multiplier becomes 1, missing free spins and
 * accumulated win become 0, and missing milestone data becomes empty dictionaries before it
 * reaches the milestone providers. Nested parts go to injected converters for reels, social
 * jackpot bonus, ways count, milestones, sticky icons and the boost feature. Previous sticky icons
 * are also pushed into the injected Slot424RespinStickyIconsHolder, so Map changes state outside
 * its target. The boost feature is converted last because it needs the finished view reels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.Milestone;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.Milestone.Milestone;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.Milestone.MilestoneConfiguration;
using ZALVETIA.Machines.Shared.Maas.Model;
using ZALVETIA.Machines.Shared.Maas.Providers;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.SocialJackpotModule.SocialJackpotBonus;
using ZALVETIA.Machines.Shared.Slot.MegaWays.Api;
using ZALVETIA.Machines.Slot.Slot.Slot336.Api.Dto.StartGame;
using ZALVETIA.Machines.Slot.Slot.Slot355.Providers.Sticky;
using ZALVETIA.Machines.Slot.Slot.Slot424.Api.Dto.StartGame;
using ZALVETIA.Machines.Slot.Slot.Slot424.Model;
using ZALVETIA.Machines.Slot.Slot.Slot424.Providers.BoostFeature;
using ZALVETIA.Machines.Slot.Slot.Slot424.Respins;
using Evtero.Ext;
using Slots.Common.API.Model.Machine;
using RouteResult = ZALVETIA.Machines.Slot.Slot.Slot424.Api.Dto.StartGame.Slot424MaasStartGameResponse;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.Providers.StartGame
{
    public class Slot424StartGameRouteProvider : IProvider<RouteResult, Slot424MaasStartGameModel>
    {
        /// <summary>
        /// Paytable names are built from icon ids, so icon 7 becomes SCAT_7.
        /// </summary>
        private const string ScatTemplate = "SCAT_{0}";

        private readonly MilestoneStateProvider _milestoneProvider;
        private readonly MilestoneConfigurationProvider _milestoneConfigurationProvider;
        private readonly WaysCountConvertor _waysCountConvertor;
        private readonly ViewReelsProvider _viewReelsProvider;
        private readonly SocialJackpotBonusProvider _socialJackpotBonusProvider;
        private readonly Slot355PreviousStickyIconsProvider _previousStickyIconsProvider;
        private readonly Slot424RespinStickyIconsHolder _stickyIconsHolder;
        private readonly Slot424MultiplierConvertor _multiplierConvertor;
        
        public Slot424StartGameRouteProvider(
            MilestoneStateProvider milestoneProvider,
            WaysCountConvertor waysCountConvertor,
            ViewReelsProvider viewReelsProvider,
            SocialJackpotBonusProvider socialJackpotBonusProvider,
            MilestoneConfigurationProvider milestoneConfigurationProvider,
            Slot355PreviousStickyIconsProvider previousStickyIconsProvider,
            Slot424RespinStickyIconsHolder stickyIconsHolder,
            Slot424MultiplierConvertor multiplierConvertor)
        {
            _milestoneProvider = milestoneProvider;
            _waysCountConvertor = waysCountConvertor;
            _viewReelsProvider = viewReelsProvider;
            _socialJackpotBonusProvider = socialJackpotBonusProvider;
            _milestoneConfigurationProvider = milestoneConfigurationProvider;
            _previousStickyIconsProvider = previousStickyIconsProvider;
            _stickyIconsHolder = stickyIconsHolder;
            _multiplierConvertor = multiplierConvertor;
        }

        public Slot424MaasStartGameModel ConvertObject(RouteResult obj)
        {
            var result = new Slot424MaasStartGameModel();
            Map(obj, result);

            return result;
        }

        public void Map(RouteResult source, Slot424MaasStartGameModel target)
        {
            target.NextRoute = source.Route.Next;
            // Bets keep their source order, and a key that is not an integer makes long.Parse
            // throw.
            target.Bets = source.Bets.Bets.Select(i => long.Parse(i.Key)).ToList();
            // DynamicMaxBet stays null unless the server flags a higher max bet; the start game
            // response provider adds its DYNAMIC_MAX_BETS feature only in the non-null case.
            target.DynamicMaxBet = source.Bets.HigherMaxBet
                ? new DynamicMaxBetModel { OriginalMaxBet = source.Bets.OriginalMaxBet }
                : null;

            target.LastBet = source.Bets.LastBet;
            target.ViewReels = _viewReelsProvider.ConvertObject(source.GameField);
            target.PayTable = GetPayTableItems(source.ScatIcons?.ScatIcons);
            target.FreeSpins = source.FreeSpins;
            target.TotalFreeSpinAmount = source.FreeSpins?.TotalFreeSpinAmount ?? 0;
            target.AccumulatedWin = source.AccumulatedWin?.Value ?? 0;
            target.MysteryIcon = source.MysteryIcon;
            target.Respins = source.Respins;
            target.Jackpots = source.Jackpots;
            target.ReSpinAccumulatedWin = source.ReSpinAccumulatedWin;
            target.BalanceInCoins = source?.UserStatus?.BalanceInCoins ?? 0;
            target.BetMultiplier = source.BetMultiplier == 0 ? 1 : source.BetMultiplier;
            if (source.UserStatus is not null)
            {
                target.BalanceInCoins = source.UserStatus.BalanceInCoins;
            }

            target.CommunalJackpotsBonusModel = _socialJackpotBonusProvider.ConvertObject(source.SocialJackpotBonus);
            target.WaysCountInfoModel = _waysCountConvertor.Convert(source.WayCountsInfo);
            // Null milestone maps are replaced with empty dictionaries, so both milestone
            // providers always receive a DTO with a non-null collection.
            target.MilestonesModel = _milestoneProvider.ConvertObject((source.Milestones != null) 
                ? new MilestonesDto
                {
                    Milestones = source.Milestones
                }
                    : new MilestonesDto { Milestones = new Dictionary<string, MilestoneItem>() });
            target.MilestonesConfigurationModel = _milestoneConfigurationProvider.ConvertObject((source.MilestonesConfiguration != null) 
                ? new MilestonesConfigurationDto
                {
                    MilestonesConfiguration = source.MilestonesConfiguration
                }
                : new MilestonesConfigurationDto { MilestonesConfiguration= new Dictionary<string, List<MilestoneConfigurationItem>>() });

            // Only the first respin counter is used; with no counters, ReSpinCount and
            // ReSpinTotalAmount keep whatever value the target already had.
            if (source.ReSpins is not null && !source.ReSpins.Counters.IsNullOrEmpty())
            {
                var counter = source.ReSpins.Counters.ElementAt(0);
                target.ReSpinCount = counter.CurrentAmount;
                target.ReSpinTotalAmount = counter.TotalAmount;
            }

            // The restored positions go into the holder as well as the model. The holder is an
            // injected instance, so what is added here stays in it after this call and is visible
            // to everything else that uses that instance.
            if (source.PreviousStickyIcons is not null)
            {
                target.RestoredStickyIcons = _previousStickyIconsProvider.ConvertObject(source.PreviousStickyIcons);
                
                _stickyIconsHolder.AddStickyIconsRange(target.RestoredStickyIcons.Positions);
            }
            
            // target.ViewReels must already be set at this point, because the List copy
            // constructor throws ArgumentNullException on null. The boost feature is then
            // converted against a transposed version built from this copy of the outer reel list.
            var transposedViewReels = new List<List<int>>(target.ViewReels);
            transposedViewReels = transposedViewReels.Transpose();
            target.BoostFeatureModel = _multiplierConvertor.Convert(source.BoostFeature, transposedViewReels);
        }

        /// <summary>
        /// Null input yields an empty list; otherwise each scatter item becomes one paytable entry
        /// whose only prize is its value cast to int.
        /// </summary>
        private List<PaytableItem> GetPayTableItems(List<Slot424MaasPayTableItem> items)
        {
            if (items == null)
            {
                return new List<PaytableItem>();
            }

            var result = new List<PaytableItem>();

            foreach (var item in items)
            {
                result.Add(new PaytableItem
                {
                    id = item.IconId,
                    name = string.Format(ScatTemplate, item.IconId),
                    prizes = new List<int> { (int)item.Value }
                });
            }

            return result;
        }
    }
}
