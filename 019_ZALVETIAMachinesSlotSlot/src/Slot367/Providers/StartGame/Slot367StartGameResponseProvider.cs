/*
 * Builds the common start response from the start model in one Map pass. Each bet becomes a bet
 * feature, and the session supplies the player's level and status. The last spin result carries
 * the field, the bet feature matching the last bet, the free-spin and re-spin counters, and one
 * JACKPOTS feature holding each jackpot's id and multiplier. The bet features must be built before
 * the last spin result, because its bet is looked up among them.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Slot.Slot367.Model;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.API.Model.Machine.Jackpot;
using StartGameResponse = Slots.Common.API.Model.Machine.StartGameResponse;
using FeatureMessage = ReelsEngine.BaseGame.ReelNetAPI.FeatureMessage;

namespace ZALVETIA.Machines.Slot.Slot.Slot367.Providers.StartGame
{
    /// <summary>
    /// Hands the start model to the game as its common start response (as 424's): the bets as features, the last spin's
    /// field, bet, free spins and re-spins, the paytable and the jackpots.
    /// </summary>
    public class Slot367StartGameResponseProvider : IProvider<Slot367MaasStartGameModel, StartGameResponse>
    {
        /// <summary>
        /// Read on each Map for the player's level and status, so every response takes them from
        /// the session as it stands at conversion.
        /// </summary>
        private readonly IGameSession _gameSession;

        public Slot367StartGameResponseProvider(IGameSession gameSession)
        {
            _gameSession = gameSession;
        }

        public StartGameResponse ConvertObject(Slot367MaasStartGameModel obj)
        {
            var result = new StartGameResponse();
            Map(obj, result);
            return result;
        }

        public void Map(Slot367MaasStartGameModel source, StartGameResponse target)
        {
            // The bets' features are numbered in the server's order.
            var betId = 0;
            // Ids count up from 0 in list order: bets [100, 500, 1000] become features 0, 1 and 2,
            // each typed Bet with the bet as its value.
            target.gameFeatures = source.Bets
                .Select(bet => new GameFeature { id = betId++, type = GameFeatureType.Bet.ToString(), value = bet })
                .ToList();
            target.linesCount = 1;
            target.bonusGameCompleted = true;
            target.userLevel = _gameSession.UserLevel;
            target.userStatus = _gameSession.UserStatus;
            target.payTable = source.PayTable;

            // If LastBet matches none of the bets, the bet is an empty GameFeature rather than
            // null; with equal bet values the first feature is taken.
            var spinInfo = new SpinResult
            {
                betMultiplier = new GameFeature(),
                features = new List<FeatureMessage>(),
                viewReels = source.ViewReels,
                bet = target.gameFeatures.FirstOrDefault(feature => feature.value == source.LastBet) ?? new GameFeature(),
                totalFreeSpins = source.TotalFreeSpinAmount,
                freeSpins = source.CurrentFreeSpinAmount,
                freeSpinsAmount = source.AccumulatedWin,
                reSpinModeId = (int)source.RespinMode,
                reSpinCount = source.ReSpinCount,
                totalReSpins = source.TotalReSpinCount,
            };
            target.lastSpinResult = spinInfo;

            var jackpots = new JackpotMessage { Jackpots = new List<JackpotItemMessage>() };
            // A model with no jackpots or no JackpotsInfo gives an empty sequence here, so the
            // JACKPOTS feature below is still added, holding an empty list.
            foreach (var jackpot in source.Jackpots?.JackpotsInfo ?? Enumerable.Empty<Slot336.Api.Dto.StartGame.Slot336MaasJackpotInfo>())
            {
                jackpots.Jackpots.Add(new JackpotItemMessage { Id = jackpot.JackpotId, Value = jackpot.Multiplier });
            }

            // The spin result was already assigned to the response, but its features list is the
            // same list object, so this feature still reaches lastSpinResult.
            spinInfo.features.Add(new FeatureMessage { TriggerType = "JACKPOTS", Values = new List<object> { jackpots } });
        }
    }
}
