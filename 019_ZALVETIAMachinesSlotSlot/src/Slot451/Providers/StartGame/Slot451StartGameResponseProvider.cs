/*
 * Builds the client StartGameResponse from the start-game model. The bet list becomes numbered bet
 * features, and the last spin result is rebuilt from the saved reels, the free-spin and re-spin
 * state, and the bet feature that matches the last bet. Features are appended in a fixed order:
 * the dynamic max-bet entry when present, then jackpots, then personal-jackpot prize pools. User
 * level and status come from the game session, not from the model.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Provider;
using ZALVETIA.Machines.Slot.Slot.Slot451.Model;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using System.Linq;
using FeatureMessage = ReelsEngine.BaseGame.ReelNetAPI.FeatureMessage;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.Providers.StartGame
{
    public class Slot451StartGameResponseProvider : IProvider<Slot451MaasStartGameModel, StartGameResponse>
    {
        private readonly IGameSession _gameSession;
        private readonly JackpotFeatureProvider _jackpotFeatureProvider;

        public Slot451StartGameResponseProvider(
            IGameSession gameSession,
            JackpotFeatureProvider jackpotFeatureProvider)
        {
            _gameSession = gameSession;
            _jackpotFeatureProvider = jackpotFeatureProvider;
        }

        public StartGameResponse ConvertObject(Slot451MaasStartGameModel obj)
        {
            var response = new StartGameResponse();
            Map(obj, response);
            return response;
        }

        public void Map(Slot451MaasStartGameModel source, StartGameResponse target)
        {
            // The lambda captures id and increments it per bet, and ToList enumerates once, so
            // bets [100, 500, 1000] get ids 0, 1 and 2 in list order.
            var id = 0;
            target.gameFeatures = source.Bets
                .Select(b =>
                        new GameFeature
                        {
                            value = b,
                            id = id++,
                            type = GameFeatureType.Bet.ToString()
                        }).ToList();
            target.linesCount = 1;
            target.bonusGameCompleted = true;
            target.payTable = new();
            target.userLevel = _gameSession.UserLevel;
            target.userStatus = _gameSession.UserStatus;
            
            var lastSpinResult = new SpinResult();
            // The last bet is matched by value against the features just built; if no bet equals
            // LastBet, a new default GameFeature is used instead of failing, and with duplicate
            // values the first match wins.
            var bet = target.gameFeatures.FirstOrDefault(i => i.value == source.LastBet) 
                      ?? new GameFeature();
            lastSpinResult.betMultiplier = new GameFeature();
            lastSpinResult.features = new();
            lastSpinResult.viewReels = source.ViewReels;
            lastSpinResult.bet = bet;
            // lastSpinResult is attached before its remaining fields are set; it is the same
            // object, so the later assignments still reach the response.
            target.lastSpinResult = lastSpinResult;
            lastSpinResult.totalFreeSpins = source.FreeSpins?.TotalFreeSpinAmount ?? 0;
            lastSpinResult.freeSpinModeId = source.FreeSpinsModeId;
            lastSpinResult.freeSpinsAmount = source.AccumulatedWin;
            lastSpinResult.freeSpins = source.FreeSpins?.CurrentFreeSpinAmount ?? 0;
            // Only the first re-spin counter is read; a missing or empty Counters list yields
            // zero values.
            var hasReSpinCounter = source.Respins?.Counters?.Any() == true;
            lastSpinResult.reSpinModeId = hasReSpinCounter ? source.Respins.Counters[0].Id : 0;
            lastSpinResult.totalReSpins = hasReSpinCounter ? source.Respins.Counters[0].TotalAmount : 0;
            lastSpinResult.reSpinCount = hasReSpinCounter ? source.Respins.Counters[0].CurrentAmount : 0;

            // Added only when the start-game route created a DynamicMaxBet, which it does when the
            // bets report a higher max bet; the entry carries the original max bet.
            if (source.DynamicMaxBet != null)
            {
                lastSpinResult.features.Add(new FeatureMessage()
                {
                    TriggerType = "DYNAMIC_MAX_BETS",
                    Values = new() {new DynamicMaxBetInfo(true, source.DynamicMaxBet.OriginalMaxBet)}
                });
            }

            lastSpinResult.features.Add(new FeatureMessage()
            {
                TriggerType = "JACKPOTS",
                Values = (List<object>)_jackpotFeatureProvider.ConvertJackpotToFeature(source.Jackpots)
            });

            lastSpinResult.features.Add(new FeatureMessage()
            {
                TriggerType = "PERSONAL_JACKPOTS_PRIZE_POOLS",
                Values = (List<object>)_jackpotFeatureProvider.ConvertPersonalJackpotPrizePoolsToFeature(source.PrizePools)
            });
        }
    }
}
