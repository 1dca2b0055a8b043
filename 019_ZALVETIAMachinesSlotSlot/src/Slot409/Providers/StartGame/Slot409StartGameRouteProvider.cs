/*
 * Converts the start game response into the start game model. It parses the bet keys, maps
 * balance, reels, free-spin and re-spin state, milestones, chest rewards, multipliers and the
 * social jackpot bonus, and builds a pay table from the scatter icons. ViewReels is stored
 * untransposed here. Chest rewards and multipliers, however, receive Transpose() of it, the same
 * orientation the spin mappers use for those conversions.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Maas.Model;
using ZALVETIA.Machines.Shared.Maas.Providers;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.SocialJackpotModule.SocialJackpotBonus;
using ZALVETIA.Machines.Slot.Slot.Slot409.Api.Dto.CashIcon;
using ZALVETIA.Machines.Slot.Slot.Slot409.Api.Dto.StartGame;
using ZALVETIA.Machines.Slot.Slot.Slot409.Model;
using ZALVETIA.Machines.Slot.Slot.Slot409.Providers.Convertors;
using Evtero.Ext;
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.Providers.StartGame
{
    public class Slot409StartGameRouteProvider : IProvider<Slot409MaasStartGameResponse, Slot409MaasStartGameModel>
    {
        private readonly Slot409ReSpinsCounterConvertor _reSpinsCounterConvertor;
        private readonly Slot409ChestConvertor _chestConvertor;
        private readonly ViewReelsProvider _viewReelsProvider;
        private readonly Slot409BowlConvertor _bowlConvertor;
        private readonly ISocialJackpotBonusConvertor _socialJackpotBonusProvider;
        private readonly Slot409MultipliersConvertor _multipliersConvertor;

        public Slot409StartGameRouteProvider(
            Slot409ReSpinsCounterConvertor reSpinsCounterConvertor,
            Slot409ChestConvertor chestConvertor,
            ViewReelsProvider viewReelsProvider,
            Slot409BowlConvertor bowlConvertor,
            ISocialJackpotBonusConvertor socialJackpotBonusProvider,
            Slot409MultipliersConvertor multipliersConvertor)
        {
            _reSpinsCounterConvertor = reSpinsCounterConvertor;
            _chestConvertor = chestConvertor;
            _viewReelsProvider = viewReelsProvider;
            _bowlConvertor = bowlConvertor;
            _socialJackpotBonusProvider = socialJackpotBonusProvider;
            _multipliersConvertor = multipliersConvertor;
        }

        
        public Slot409MaasStartGameModel ConvertObject(Slot409MaasStartGameResponse obj)
        {
            var result = new Slot409MaasStartGameModel();
            Map(obj, result);
            return result;
        }
        public void Map(Slot409MaasStartGameResponse source, Slot409MaasStartGameModel target)
        {
            target.NextRoute = source.Route.Next;
            // Each bet key string is parsed with long.Parse, so the key "2500" becomes 2500, while
            // a non-numeric key throws FormatException.
            target.Bets = source.Bets.Bets.Select(i => long.Parse(i.Key)).ToList();
            // DynamicMaxBet is built only when HigherMaxBet is set; otherwise it stays null, and
            // the response provider then adds no DYNAMIC_MAX_BETS feature.
            target.DynamicMaxBet = source.Bets.HigherMaxBet
                ? new DynamicMaxBetModel
                {
                    OriginalMaxBet = source.Bets.OriginalMaxBet
                }
                : null;
            target.LastBet = source.Bets.LastBet;
            if (source.UserStatus != null)
            {
                target.BalanceInCoins = source.UserStatus.BalanceInCoins;
            }
            // The grid is not transposed here, unlike in the spin mappers.
            target.ViewReels = _viewReelsProvider.ConvertObject(source.GameField);
            target.FreeSpins = source.FreeSpins;
            target.TotalFreeSpinAmount = source.FreeSpins?.TotalFreeSpinAmount ?? 0;
            target.CollectedWinSum = source.CollectedWinSum;
            target.AccumulatedWin = source.AccumulatedWin?.Value ?? 0;
            // Both parts fall back to 0 when absent; collected 300 plus accumulated 200 gives 500.
            target.ReSpinsFreeSpinsWinAmount = target.CollectedWinSum + target.AccumulatedWin;
            // A missing LinesCount block defaults to 1 line.
            target.LinesCount = source.LinesCount?.linesCount ?? 1;
            target.PayTable = GetPayTableItems(source.ScatIcons);
            target.MilestonesConfigurationModel = _bowlConvertor.Convert(source.MilestonesConfiguration);
            target.MilestonesModel = _bowlConvertor.Convert(source.Milestones);
            // A zero multiplier is treated as 1, so 0 becomes 1 and 3 stays 3.
            target.BetMultiplier = source.BetMultiplier == 0 ? 1 : source.BetMultiplier;
            _reSpinsCounterConvertor.Convert(source.ReSpins, target);
            // A missing mode becomes 0, which the spin mappers treat as single-grid.
            target.RespinMode = source.RespinMode?.Id ?? 0;
            target.TypedBet = source.Bet;

            if (source.ChestRewards != null)
            {
                // The transposed grid is passed so that chest positions match the orientation used
                // by the spin mappers.
                target.ChestRewards = _chestConvertor.Convert(source.ChestRewards, target.ViewReels.Transpose());
            }
            
            if (source.Multipliers != null)
            {
                target.Multipliers = _multipliersConvertor.Convert(source.Multipliers, target.ViewReels.Transpose());
            }
            
            // The social jackpot bonus is converted whether or not the DTO carries one.
            target.CommunalJackpotsBonusModel = _socialJackpotBonusProvider.ConvertObject(source.SocialJackpotBonus);
        }

        /// <summary>
        /// Produces one pay-table item per scatter icon, holding its id, a SCAT_-prefixed name and
        /// a single prize; icon 12 with value 50 becomes SCAT_12 with prizes [50]. The ScatIcons
        /// list is iterated directly, so it must be non-null.
        /// </summary>
        private List<PaytableItem> GetPayTableItems(Slot409PayTable payTableModel)
        {
            var payTableItems = new List<PaytableItem>();
            foreach (var scatIcon in payTableModel.ScatIcons)
            {
                payTableItems.Add(new PaytableItem
                {
                    id = scatIcon.IconId,
                    name = $"SCAT_{scatIcon.IconId}",
                    prizes = new List<int> { scatIcon.Value }
                });
            }

            return payTableItems;
        }
    }
}
