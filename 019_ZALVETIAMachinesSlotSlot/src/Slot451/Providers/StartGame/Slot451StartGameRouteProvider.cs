/*
 * Maps the start-game response into the start-game model, which feeds the start-game client
 * response and also serves as the reel fallback in the mini-game route. Bets are parsed from the
 * keys of the bet map, and reels are converted without transposing, then extended when OrbMode is
 * 1. Scatter icons become pay-table items, and jackpot, wheel, social-jackpot and milestone data
 * pass through their own providers. Optional blocks such as free spins, accumulated win, user
 * status and milestones fall back to zero, the model's default or empty dictionaries.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.Milestone.Milestone;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.Milestone.MilestoneConfiguration;
using ZALVETIA.Machines.Shared.Maas.Model;
using ZALVETIA.Machines.Shared.Maas.Providers;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.PersonalJackpotModule.Providers;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.SocialJackpotModule.SocialJackpotBonus;
using ZALVETIA.Machines.Slot.Slot.Slot451.Api.Dto.StartGame;
using ZALVETIA.Machines.Slot.Slot.Slot451.Model;
using ZALVETIA.Machines.Slot.Slot.Slot451.Providers.Wheel;
using Evtero.Ext;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.Providers.StartGame
{
    public class Slot451StartGameRouteProvider : IProvider<Slot451MaasStartGameResponse, Slot451MaasStartGameModel>
    {
        /// <summary>
        /// Format for pay-table names, so icon id 7 becomes "SCAT_7".
        /// </summary>
        private const string ScatTemplate = "SCAT_{0}";
        private readonly Slot451WheelConfigurationProvider _wheelConfigurationProvider;
        private readonly ViewReelsProvider _viewReelsProvider;
        private readonly SocialJackpotBonusProvider _socialJackpotBonusProvider;
        private readonly PersonalJackpotPrizePoolProvider _personalJackpotPrizePoolProvider;
        private readonly PersonalJackpotConfigsProvider _personalJackpotConfigsProvider;
        private readonly MilestoneStateProvider _milestoneProvider;
        private readonly MilestoneConfigurationProvider _milestoneConfigurationProvider;

        public Slot451StartGameRouteProvider(
            Slot451WheelConfigurationProvider wheelConfigurationProvider,
            ViewReelsProvider viewReelsProvider,
            SocialJackpotBonusProvider socialJackpotBonusProvider,
            PersonalJackpotPrizePoolProvider personalJackpotPrizePoolProvider,
            PersonalJackpotConfigsProvider personalJackpotConfigsProvider,
            MilestoneStateProvider milestoneProvider,
            MilestoneConfigurationProvider milestoneConfigurationProvider)
        {
            _wheelConfigurationProvider = wheelConfigurationProvider;
            _viewReelsProvider = viewReelsProvider;
            _socialJackpotBonusProvider = socialJackpotBonusProvider;
            _personalJackpotPrizePoolProvider = personalJackpotPrizePoolProvider;
            _personalJackpotConfigsProvider = personalJackpotConfigsProvider;
            _milestoneProvider = milestoneProvider;
            _milestoneConfigurationProvider = milestoneConfigurationProvider;
        }

        public Slot451MaasStartGameModel ConvertObject(Slot451MaasStartGameResponse obj)
        {
            var model = new Slot451MaasStartGameModel();
            Map(obj, model);
            return model;
        }

        public void Map(Slot451MaasStartGameResponse source, Slot451MaasStartGameModel target)
        {
            target.NextRoute = source.Route.Next;
            // Every key must parse as a long or long.Parse throws FormatException; keys "100" and
            // "500" give [100, 500], in the map's enumeration order.
            target.Bets = source.Bets.Bets.Select(i=>long.Parse(i.Key)).ToList();
            // Stays null unless HigherMaxBet is set, and the start-game response provider adds the
            // dynamic max-bet feature only when it is non-null.
            target.DynamicMaxBet = source.Bets.HigherMaxBet ? new DynamicMaxBetModel()
            {
                OriginalMaxBet = source.Bets.OriginalMaxBet,
            } : null;
            target.LastBet = source.Bets.LastBet;
            // Unlike the spin routes, these reels are not transposed here; the mini-game route
            // transposes the start model's reels when it falls back to them.
            target.ViewReels = _viewReelsProvider.ConvertObject(source.GameField);
            if (source.OrbMode == 1)
            {
                // OrbMode is also stored as FreeSpinsModeId below, so the extended grid and the
                // free-spin mode come from the same value.
                target.ViewReels = target.ViewReels.ExtendGameFields(2);
            }
            target.PayTable = GetPayTableItems(source.ScatIcons);
            target.FreeSpins = source.FreeSpins;
            target.FreeSpinsModeId = source.OrbMode;
            target.TotalFreeSpinAmount = source.FreeSpins?.TotalFreeSpinAmount ?? 0;
            // A missing accumulated win gives 0; the start-game response provider reports it as
            // the last spin's free-spins amount.
            target.AccumulatedWin = source.AccumulatedWin?.Value ?? 0;
            target.MysteryIcon = source.MysteryIcon;
            target.Respins = source.Respins;
            target.Jackpots = _personalJackpotConfigsProvider.ConvertObject(source.PersonalJackpotConfigs);
            target.PrizePools = _personalJackpotPrizePoolProvider.ConvertObject(source.PrizePools);
            target.ReSpinAccumulatedWin = source.ReSpinAccumulatedWin;
            target.WheelConfiguration = _wheelConfigurationProvider.ConvertObject(source.JackpotWheel);
            // With no user status, BalanceInCoins keeps the model's default.
            if (source.UserStatus != null)
            {
                target.BalanceInCoins = source.UserStatus!.BalanceInCoins;
            }
            target.CommunalJackpotsBonusModel = _socialJackpotBonusProvider.ConvertObject(source.SocialJackpotBonus);
            target.MilestonesModel = _milestoneProvider.ConvertObject(
                new MilestonesDto()
                {
                    Milestones = source.Milestones ?? new Dictionary<string, MilestoneItem>()
                });
            // A null configuration map becomes an empty dictionary, so the configuration provider
            // always receives a populated DTO, as with the milestone state above.
            target.MilestonesConfigurationModel = _milestoneConfigurationProvider.ConvertObject(
                new MilestonesConfigurationDto()
                {
                    MilestonesConfiguration = source.MilestonesConfiguration ?? new Dictionary<string, List<MilestoneConfigurationItem>>()
                });
        }

        /// <summary>
        /// Builds one pay-table item per scatter icon in input order, taking the id and name from
        /// IconId and a single prize from Value. items must not be null, since a foreach over null
        /// throws NullReferenceException; an empty list gives an empty pay table.
        /// </summary>
        private List<Slot451PaytableItem> GetPayTableItems(List<Slot451MaasPayTableItem> items)
        {
            var out_items = new List<Slot451PaytableItem>();
            foreach (var mass_item in items)
            {
                out_items.Add(new()
                {
                    id = mass_item.IconId,
                    name = string.Format(ScatTemplate, mass_item.IconId),
                    prizes = new() {mass_item.Value},
                });
            }

            return out_items;
        }
    }
}
