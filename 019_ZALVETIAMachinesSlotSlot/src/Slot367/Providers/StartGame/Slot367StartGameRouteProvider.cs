/*
 * Turns the server's start answer into the start model in one Map pass. It reads the next route,
 * parses the bets from their keys, converts the field through the reel provider and takes the
 * balance. It also builds a paytable from the scatter icons, copies the jackpots and converts the
 * social jackpot bonus, then reads the free-spin, re-spin and scatter state. Optional parts
 * default to zero or an empty list when absent. Route, Bets and GameField are read without a null
 * check, so they must be present.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Maas.Providers;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.SocialJackpotModule.SocialJackpotBonus;
using ZALVETIA.Machines.Slot.Slot.Slot367.Api.Dto.StartGame;
using ZALVETIA.Machines.Slot.Slot.Slot367.Features.Enums;
using ZALVETIA.Machines.Slot.Slot.Slot367.Model;
using ZALVETIA.Machines.Slot.Slot.Slot367.Providers.Spin;
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Slot.Slot.Slot367.Providers.StartGame
{
    /// <summary>
    /// Reads the start's answer into the start model (as 424's route provider): the route, the bets, the field, the
    /// balance, the scatters' paytable, the jackpots, the free spins and re-spins left going with the coins on their board.
    /// </summary>
    public class Slot367StartGameRouteProvider : IProvider<Slot367MaasStartGameResponse, Slot367MaasStartGameModel>
    {
        /// <summary>
        /// Scatter paytable names are built from this template: icon 12 becomes SCAT_12.
        /// </summary>
        private const string ScatTemplate = "SCAT_{0}";

        private readonly ViewReelsProvider _viewReelsProvider;
        private readonly SocialJackpotBonusProvider _socialJackpotBonusProvider;

        public Slot367StartGameRouteProvider(ViewReelsProvider viewReelsProvider, SocialJackpotBonusProvider socialJackpotBonusProvider)
        {
            _viewReelsProvider = viewReelsProvider;
            _socialJackpotBonusProvider = socialJackpotBonusProvider;
        }

        public Slot367MaasStartGameModel ConvertObject(Slot367MaasStartGameResponse obj)
        {
            var result = new Slot367MaasStartGameModel();
            Map(obj, result);
            return result;
        }

        public void Map(Slot367MaasStartGameResponse source, Slot367MaasStartGameModel target)
        {
            target.NextRoute = source.Route.Next;
            // The bets come as their values' keys.
            target.Bets = source.Bets.Bets.Select(bet => long.Parse(bet.Key)).ToList();
            target.LastBet = source.Bets.LastBet;
            target.ViewReels = _viewReelsProvider.ConvertObject(source.GameField);
            target.BalanceInCoins = source.UserStatus?.BalanceInCoins ?? 0;
            // Each scatter icon gives one paytable entry with a single prize, its value cast to
            // int: icon 7 worth 250 becomes id 7, name SCAT_7, prizes [250].
            target.PayTable = (source.ScatIcons ?? new List<ZALVETIA.Machines.Slot.Slot.Slot424.Api.Dto.StartGame.Slot424MaasPayTableItem>())
                .Select(item => new PaytableItem { id = item.IconId, name = string.Format(ScatTemplate, item.IconId), prizes = new List<int> { (int)item.Value } })
                .ToList();
            target.Jackpots = source.Jackpots;
            target.CommunalJackpotsBonusModel = _socialJackpotBonusProvider.ConvertObject(source.SocialJackpotBonus);
            target.TotalFreeSpinAmount = source.FreeSpins?.TotalFreeSpinAmount ?? 0;
            target.CurrentFreeSpinAmount = source.FreeSpins?.CurrentFreeSpinAmount ?? 0;
            target.AccumulatedWin = source.AccumulatedWin?.Value ?? 0;
            // Only the first re-spin counter is read; with no re-spins or no counters, both
            // re-spin counts are 0.
            var counter = source.ReSpins?.Counters?.FirstOrDefault();
            target.ReSpinCount = counter?.CurrentAmount ?? 0;
            target.TotalReSpinCount = counter?.TotalAmount ?? 0;
            // A missing mode gives 0 cast to the enum.
            target.RespinMode = (Slot367RespinMode)(source.RespinMode?.Id ?? 0);
            // Uses the spin route provider's helper, so the start and the spins read scatter
            // values the same way.
            target.ScatValues = Slot367MaasSpinRouteProvider.ToScatValues(source.ScatValues);
            target.ProgressState = source.ProgressState;
        }
    }
}
