/*
 * Converts the start answer in two stages: Map from the response fills the start model, and Map
 * from the model fills the common start response. The first stage parses the bets from their keys,
 * keeps the field as the reel provider returns it and converts the social jackpot bonus. The
 * second numbers the bets as features and reports an open wheel bonus. It then builds the last
 * spin result around the bet feature matching LastBet and adds the jackpots as one feature. The
 * bet features must exist before the last spin result looks its bet up among them.
 */
using System.Collections.Generic;
using System.Linq;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.API.Model.Machine.Jackpot;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.ReelNetAPI.Model.Features;
using ZALVETIA.Machines.Shared.Maas.Providers;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.SocialJackpotModule.SocialJackpotBonus;
using ZALVETIA.Machines.Slot.Slot.Slot369.Api.Dto;
using ZALVETIA.Machines.Slot.Slot.Slot369.Api.Model;
using FeatureMessage = ReelsEngine.BaseGame.ReelNetAPI.FeatureMessage;
using StartGameResponse = Slots.Common.API.Model.Machine.StartGameResponse;

namespace ZALVETIA.Machines.Slot.Slot.Slot369.Api.Providers
{
    /// <summary>
    /// The start's answer read into its model (the field as the server deals it), and the model as the common start:
    /// its bets as the bet features (one line), the field, the free spins running (and their win so far) and the jackpots' multipliers as the
    /// JACKPOTS feature.
    /// </summary>
    public class Slot369StartGameRouteProvider : IProvider<Slot369MaasStartGameResponse, Slot369MaasStartGameModel>,
        IProvider<Slot369MaasStartGameModel, StartGameResponse>
    {
        private readonly ViewReelsProvider _viewReelsProvider;
        private readonly SocialJackpotBonusProvider _socialJackpotBonusProvider;
        /// <summary>
        /// Supplies the player's level and status to the common response on each conversion.
        /// </summary>
        private readonly IGameSession _gameSession;

        public Slot369StartGameRouteProvider(ViewReelsProvider viewReelsProvider, SocialJackpotBonusProvider socialJackpotBonusProvider,
            IGameSession gameSession)
        {
            _viewReelsProvider = viewReelsProvider;
            _socialJackpotBonusProvider = socialJackpotBonusProvider;
            _gameSession = gameSession;
        }

        public Slot369MaasStartGameModel ConvertObject(Slot369MaasStartGameResponse obj)
        {
            var target = new Slot369MaasStartGameModel();
            Map(obj, target);
            return target;
        }

        public void Map(Slot369MaasStartGameResponse source, Slot369MaasStartGameModel target)
        {
            target.NextRoute = source.Route.Next;
            // long.Parse throws on a key that is not an integer, so one such key fails the whole
            // start conversion.
            target.Bets = source.Bets.Bets.Select(i => long.Parse(i.Key)).ToList();
            target.LastBet = source.Bets.LastBet;
            // Not transposed, unlike the spin provider's field, so the start field keeps the reel
            // provider's layout.
            target.ViewReels = _viewReelsProvider.ConvertObject(source.GameField);
            target.BalanceInCoins = source.UserStatus?.BalanceInCoins ?? 0;
            // The free-spin DTO is kept whole and may be null; the second stage reads its counts
            // with null checks and uses 0 when absent.
            target.FreeSpins = source.FreeSpins;
            target.FreeSpinsAccumulatedWin = source.AccumulatedWin?.Value ?? 0;
            target.Jackpots = source.Jackpots;
            target.CommunalJackpotsBonusModel = _socialJackpotBonusProvider.ConvertObject(source.SocialJackpotBonus);
        }

        public StartGameResponse ConvertObject(Slot369MaasStartGameModel obj)
        {
            var target = new StartGameResponse();
            Map(obj, target);
            return target;
        }

        public void Map(Slot369MaasStartGameModel source, StartGameResponse target)
        {
            var betId = 0;
            // Ids follow the list order: bets [50, 100, 250] become features 0, 1 and 2, each
            // typed Bet with the bet as its value.
            target.gameFeatures = source.Bets.Select(x => new GameFeature { id = betId++, type = GameFeatureType.Bet.ToString(), value = x }).ToList();
            target.linesCount = 1;
            // (its wheel left open, the start's next route the wheel's, as its spins tell their bonus: the machine recovers it)
            target.bonusGameCompleted = source.NextRoute != Configurations.Slot369MaasRequestConfiguration.WheelSpinRoute;
            target.payTable = new();
            target.userLevel = _gameSession.UserLevel;
            target.userStatus = _gameSession.UserStatus;
            target.reelsToSpin = source.ViewReels;
            // Absent jackpots or jackpot info give an empty jackpot list, and the JACKPOTS feature
            // below is still sent with it.
            var jackpots = new JackpotMessage
            {
                Jackpots = (source.Jackpots?.JackpotsInfo ?? new()).Select(j => new JackpotItemMessage { Id = j.JackpotId, Value = j.Multiplier }).ToList()
            };
            // If LastBet matches no bet, the last spin's bet is an empty GameFeature; with equal
            // bet values the first feature is taken.
            target.lastSpinResult = new SpinResult
            {
                betMultiplier = new GameFeature(),
                bet = target.gameFeatures.FirstOrDefault(i => i.value == source.LastBet) ?? new GameFeature(),
                viewReels = source.ViewReels,
                winLines = new(),
                freeSpins = source.FreeSpins?.CurrentFreeSpinAmount ?? 0,
                totalFreeSpins = source.FreeSpins?.TotalFreeSpinAmount ?? 0,
                freeSpinsAmount = source.FreeSpinsAccumulatedWin,
                features = new List<FeatureMessage>
                {
                    new FeatureMessage { TriggerType = JackpotFeatureExtensions.JackpotsFeatureType, Values = new() { jackpots } }
                }
            };
        }
    }
}
