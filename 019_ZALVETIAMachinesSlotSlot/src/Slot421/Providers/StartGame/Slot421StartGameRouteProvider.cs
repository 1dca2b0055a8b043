/*
 * Maps the server's start-game reply into the start-game model used by the response provider, belt
 * selection and wheel reader. Bets, balance, reels, free spins, wheel, belts, bet mode and
 * milestones are copied or converted. Missing optional blocks fall back to zeros, nulls or empty
 * collections. Belt config is built last among the bet fields because it needs the last and
 * average bet already stored on the target.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.Milestone.Milestone;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.Milestone.MilestoneConfiguration;
using ZALVETIA.Machines.Shared.Maas.Model;
using ZALVETIA.Machines.Shared.Maas.Model.Bet;
using ZALVETIA.Machines.Shared.Maas.Providers;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.SocialJackpotModule.SocialJackpotBonus;
using ZALVETIA.Machines.Slot.Slot.Slot421.Api.Dto.StartGame;
using ZALVETIA.Machines.Slot.Slot.Slot421.Api.Dto.Wheel;
using ZALVETIA.Machines.Slot.Slot.Slot421.Model;
using ZALVETIA.Machines.Slot.Slot.Slot421.Providers.PrizeBar;
using ZALVETIA.Machines.Slot.Slot.Slot421.Providers.Wheel;
using Evtero.Ext;
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.Providers.StartGame
{
    public class Slot421StartGameRouteProvider : IProvider<Slot421MaasStartGameResponse, Slot421MaasStartGameModel>
    {
        private readonly ViewReelsProvider _viewReelsProvider;
        private readonly Slot421BonusProvider _bonusProvider;
        private readonly Slot421PrizeBarBeltConfigProvider _prizeBarBeltConfigProvider;
        private readonly SocialJackpotBonusProvider _socialJackpotBonusProvider;
        private readonly MilestoneStateProvider _milestoneProvider;
        private readonly MilestoneConfigurationProvider _milestoneConfigurationProvider;
        
        public Slot421StartGameRouteProvider(ViewReelsProvider viewReelsProvider, Slot421BonusProvider bonusProvider,
            Slot421PrizeBarBeltConfigProvider prizeBarBeltConfigProvider, SocialJackpotBonusProvider socialJackpotBonusProvider,
            MilestoneStateProvider milestoneProvider, MilestoneConfigurationProvider milestoneConfigurationProvider)
        {
            _viewReelsProvider = viewReelsProvider;
            _bonusProvider = bonusProvider;
            _prizeBarBeltConfigProvider = prizeBarBeltConfigProvider;
            _socialJackpotBonusProvider = socialJackpotBonusProvider;
            _milestoneProvider = milestoneProvider;
            _milestoneConfigurationProvider = milestoneConfigurationProvider;
        }

        public Slot421MaasStartGameModel ConvertObject(Slot421MaasStartGameResponse obj)
        {
            var model = new Slot421MaasStartGameModel();
            Map(obj, model);

            return model;
        }

        public void Map(Slot421MaasStartGameResponse source, Slot421MaasStartGameModel target)
        {
            target.NextRoute = source.Route.Next;
            // Each bet key is parsed as a long in the dictionary's enumeration order. Keys "100"
            // and "250" become [100, 250]; a non-numeric key makes long.Parse throw.
            target.Bets = source.Bets.Bets.Select(i => long.Parse(i.Key)).ToList();
            // The dynamic max bet is only populated when the reply flags a higher max bet;
            // otherwise it is null.
            target.DynamicMaxBet = source.Bets.HigherMaxBet ? new DynamicMaxBetModel {OriginalMaxBet = source.Bets.OriginalMaxBet} : null;
            target.LastBet = source.Bets.LastBet;
            // Balance falls back to 0 when user status is missing.
            target.BalanceInCoins = source?.UserStatus?.BalanceInCoins ?? 0;
            // Unlike the spin mapping, these view reels are stored without transposing.
            target.ViewReels = _viewReelsProvider.ConvertObject(source.GameField);
            // The pay table is always an empty list.
            target.PayTable = new List<PaytableItem>();
            // The raw free-spin block is kept because the start-game response provider reads the
            // current and total counts from it.
            target.FreeSpins = source.FreeSpins;
            target.TotalFreeSpinAmount = source.FreeSpins?.TotalFreeSpinAmount ?? 0;
            target.AccumulatedWin = source.AccumulatedWin?.Value ?? 0;
            // A missing mode becomes 0 cast to the enum.
            target.FreeSpinMode = (Providers.FreeSpins.Slot421FreeSpinModeEnum)(source.FreeSpinMode?.ModeId ?? 0);

            if (source.Jackpots != null)
            {
                target.Jackpots = source.Jackpots;
            }

            target.CommunalJackpotsBonusModel = _socialJackpotBonusProvider.ConvertObject(source.SocialJackpotBonus);

            if (source.WheelsStatus != null)
            {
                // An empty wheel list leaves the wheel unset; the rest of the reply is still mapped.
                if (source.WheelsStatus.Wheels.FirstOrDefault() is { } wheel)
                {
                    // Only the first wheel is used. Setting it is what later marks the bonus game
                    // as not completed in the start-game response.
                    target.Wheel = _bonusProvider.Convert(wheel);
                }
            }

            target.AverageBet = source.AvgBet?.AvgBet ?? 0;
            target.WheelAccumulatedWin = source.WheelAccumulatedWin?.Value ?? 0;
            target.BgBeltsByBet = source.BgBeltsByBet;
            target.FsBeltsByBet = source.FsBeltByBet;
            // Depends on LastBet, AverageBet and both belt maps already being set above, so this
            // call must stay after those assignments.
            target.BgBeltConfigModel = _prizeBarBeltConfigProvider.Convert(source.BeltsConfig, target.BgBeltsByBet,
                target.FsBeltsByBet, target.LastBet, target.AverageBet);
            // With no bet block, the last bet is used with BetType.None.
            target.BetModel = source.Bet != null
                ? new TypedBetModel
                {
                    Value = source.Bet.Value,
                    BetType = source.Bet.Mode.ParseValuedEnum(BetType.None)
                }
                : new TypedBetModel{Value = source.Bets.LastBet, BetType = BetType.None};

            // Null milestone data and null milestone configuration are each replaced with empty
            // dictionaries before conversion.
            target.MilestonesModel = _milestoneProvider.ConvertObject(new MilestonesDto
            {
                Milestones = source.Milestones ?? new Dictionary<string, MilestoneItem>()
            });
            target.MilestonesConfigurationModel = _milestoneConfigurationProvider.ConvertObject(new MilestonesConfigurationDto
            {
                MilestonesConfiguration = source.MilestonesConfiguration ?? new Dictionary<string, List<MilestoneConfigurationItem>>()
            });
        }
    }
}
