/*
 * Builds the start-game model from the server's start response. It copies or converts bets,
 * dynamic max bet, reels, free spin and respin state, award zone, jackpot configs, prize pools,
 * the first-time flag and balance. While a respin is still running, a reel modifier is applied
 * using the blank icon and the dimmed icon sets. The pay table is built from scatter icon entries,
 * with a second entry per cash or scatter icon at an offset id.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Maas.Model;
using ZALVETIA.Machines.Shared.Maas.Providers;
using ZALVETIA.Machines.Shared.Slot.AwardZone.Providers;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.PersonalJackpotModule.Providers;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.IconEnumerator;
using ZALVETIA.Machines.Slot.Slot.Slot417.Api.Dto.CashIcon;
using ZALVETIA.Machines.Slot.Slot.Slot417.Api.Dto.StartGame;
using ZALVETIA.Machines.Slot.Slot.Slot417.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot417.Model;
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Slot.Slot.Slot417.Providers.StartGame
{
    public class Slot417StartGameRouteProvider : IProvider<Slot417MaasStartGameResponse, Slot417MaasStartGameModel>   
    {
        private readonly ViewReelsProvider _viewReelsProvider;
        private readonly AwardZoneProvider _awardZoneProvider;
        private readonly PersonalJackpotPrizePoolProvider _personalJackpotPrizePoolProvider;
        private readonly PersonalJackpotConfigsProvider _personalJackpotConfigsProvider;
        private readonly Slot417MainConfig _mainConfig;

        public Slot417StartGameRouteProvider(
            ViewReelsProvider viewReelsProvider,
            AwardZoneProvider awardZoneProvider,
            Slot417MainConfig mainConfig,
            PersonalJackpotPrizePoolProvider personalJackpotPrizePoolProvider,
            PersonalJackpotConfigsProvider personalJackpotConfigsProvider)
        {
            _viewReelsProvider = viewReelsProvider;
            _awardZoneProvider = awardZoneProvider;
            _mainConfig = mainConfig;
            _personalJackpotPrizePoolProvider = personalJackpotPrizePoolProvider;
            _personalJackpotConfigsProvider = personalJackpotConfigsProvider;
        }

        public Slot417MaasStartGameModel ConvertObject(Slot417MaasStartGameResponse obj)
        {
            var model = new Slot417MaasStartGameModel();
            Map(obj, model);
            return model;
        }

        public void Map(Slot417MaasStartGameResponse source, Slot417MaasStartGameModel target)
        {
            target.NextRoute = source.Route.Next;
            // Bet keys are parsed as long in enumeration order; long.Parse throws on a non-numeric
            // key.
            target.Bets = source.Bets.Bets.Select(i => long.Parse(i.Key)).ToList();
            // The dynamic max bet is set only when HigherMaxBet is true and is null otherwise.
            target.DynamicMaxBet = source.Bets.HigherMaxBet ? new DynamicMaxBetModel { OriginalMaxBet = source.Bets.OriginalMaxBet } : null;
            target.LastBet = source.Bets.LastBet;
            target.ViewReels = _viewReelsProvider.ConvertObject(source.GameField);
            target.PayTable = GetPayTableItems(source.ScatIcons);
            target.FreeSpins = source.FreeSpins;
            target.TotalFreeSpinAmount = source.FreeSpins?.TotalFreeSpinAmount ?? 0;
            target.AccumulatedWin = source.AccumulatedWin?.Value ?? 0;
            target.MysteryIcon = source.MysteryIcon;
            target.Respins = source.Respins;
            // A respin counts as running only when the first counter has a current amount above
            // zero; null Respins, null or empty Counters skip the modifier.
            if (target.Respins != null && target.Respins.Counters != null && target.Respins.Counters.Any() && target.Respins.Counters.First().CurrentAmount > 0)
            {
                // Passes the blank icon as a one-entry list and, as the second list, the dimmed
                // regular and dimmed wild icon ids joined by Union, which drops duplicates.
                target.ViewReels.ApplyModifier(
                    new ReplacePoolIconsWithRandomIconViewReelsModifier(
                        new List<int>
                        {
                            _mainConfig.Icons.BlankIcon
                        },
                        _mainConfig.Icons.DimmedRegularIcons.Union(_mainConfig.Icons.DimmedWildIcons).ToList()));
            }
            target.ReSpinAccumulatedWin = source.ReSpinAccumulatedWin?.Value ?? 0;
            target.AwardZone = _awardZoneProvider.ConvertObject(source.AwardZone);
            target.Jackpots = _personalJackpotConfigsProvider.ConvertObject(source.PersonalJackpotConfigs);
            target.PrizePools = _personalJackpotPrizePoolProvider.ConvertObject(source.PrizePools);
            // Optional sections leave the corresponding target fields unchanged when the server
            // omits them.
            if (source.FirstTimeUserExperienceFeature != null)
            {
                target.IsFirstTimeUserExperienceFeature = source.FirstTimeUserExperienceFeature.FirstTime;
            }
            if (source.UserStatus != null)
            {
                target.BalanceInCoins = source.UserStatus.BalanceInCoins;
            }
        }
        
        /// <summary>
        /// Returns an empty list for null input. Each item adds an entry named SCAT_ plus its id
        /// with its single prize value. Cash and scatter icons also add a twin at id plus the dim
        /// offset with the same prize. For example, icon 12 with offset 100 gives entries 12 and
        /// 112.
        /// </summary>
        private List<PaytableItem> GetPayTableItems(List<Slot417PayTableItem> items)
        {
            var payTableItems = new List<PaytableItem>();

            if (items == null)
            {
                return payTableItems;
            }

            foreach (var payTable in items)
            {
                payTableItems.Add(new PaytableItem
                {
                    id = payTable.IconId,
                    name = $"SCAT_{payTable.IconId}",
                    prizes = new List<int>
                    {
                        payTable.Value,
                    },
                });

                if (_mainConfig.Icons.CashIcons.Any(x => x == payTable.IconId)
                    || _mainConfig.Icons.ScatIcons.Any(x => x == payTable.IconId))
                {
                    payTableItems.Add(new PaytableItem
                    {
                        id = payTable.IconId + _mainConfig.ParamsConfig.IconIdColorToDimOffset,
                        name = $"SCAT_{payTable.IconId + _mainConfig.ParamsConfig.IconIdColorToDimOffset}",
                        prizes = new List<int>
                        {
                            payTable.Value,
                        },
                    });
                }
            }
            return payTableItems;
        }
    }
}
