/*
 * Builds the client StartGameResponse from the Slot417 start-game model. Map turns the model's
 * bets into numbered Bet game features and sets fixed fields plus the session's user level and
 * status. It also fills a lastSpinResult with the reels, the selected bet, free-spin and re-spin
 * counters and the accumulated win. The injected JackpotFeatureProvider turns jackpot and personal
 * prize pool data into feature messages, and a dynamic max bet message is added only when the
 * model carries one.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot417.Providers.StartGame
{
    using System.Collections.Generic;
    using System.Linq;
    using ZALVETIA.Machines.Core.ReelNetAPI;
    using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Provider;
    using ZALVETIA.Machines.Slot.Slot.Slot417.Model;
    using global::Slots.Common;
    using global::Slots.Common.API.Model.Machine;
    using SpinResult = global::Slots.Common.API.Model.Machine.SpinResult;
    using StartGameResponse = global::Slots.Common.API.Model.Machine.StartGameResponse;
    using FeatureMessage = global::ReelsEngine.BaseGame.ReelNetAPI.FeatureMessage;

    public class Slot417StartGameResponseProvider : IProvider<Slot417MaasStartGameModel, StartGameResponse>
    {
        private readonly IGameSession _gameSession;
        private readonly JackpotFeatureProvider _jackpotFeatureProvider;

        public Slot417StartGameResponseProvider(
            IGameSession gameSession,
            JackpotFeatureProvider jackpotFeatureProvider)
        {
            _gameSession = gameSession;
            _jackpotFeatureProvider = jackpotFeatureProvider;
        }

        public StartGameResponse ConvertObject(Slot417MaasStartGameModel obj)
        {
            StartGameResponse destination = new StartGameResponse();
            Map(obj, destination);
            return destination;
        }

        public void Map(Slot417MaasStartGameModel source, StartGameResponse target)
        {
            // Ids come from a counter bumped inside the Select, and ToList runs it at once in bet
            // order, so bets [100, 200, 500] get ids 0, 1 and 2.
            var betId = 0;
            target.gameFeatures = source.Bets.Select(b => new GameFeature()
            {
                value = b,
                id = betId++,
                type = GameFeatureType.Bet.ToString()
            }).ToList();

            target.linesCount = 1;
            target.bonusGameCompleted = true;
            target.payTable = source.PayTable;

            target.userLevel = _gameSession.UserLevel;
            target.userStatus = _gameSession.UserStatus;

            SpinResult spinResult = new SpinResult();
            // Picks the bet feature whose value equals LastBet, so with bets [100, 200, 500] and
            // LastBet 200 this is id 1; if no bet matches, an empty GameFeature is used instead of
            // null.
            GameFeature? bet = target.gameFeatures.FirstOrDefault(i => i.value == source.LastBet) ?? new GameFeature();
            spinResult.betMultiplier = new GameFeature();
            spinResult.features = new();
            spinResult.viewReels = source.ViewReels;
            spinResult.bet = bet;
            target.lastSpinResult = spinResult;

            // Missing free-spin data gives counts of 0, while the accumulated win is copied into
            // freeSpinsAmount in every case.
            spinResult.totalFreeSpins = source.FreeSpins?.TotalFreeSpinAmount ?? 0;
            spinResult.freeSpinsAmount = source.AccumulatedWin;
            spinResult.freeSpins = source.FreeSpins?.CurrentFreeSpinAmount ?? 0;

            // Only the first re-spin counter is read, and with no Respins object each of these
            // three values falls back to 0.
            spinResult.reSpinModeId = source.Respins?.Counters.FirstOrDefault()?.Id ?? 0;
            spinResult.totalReSpins = source.Respins?.Counters.FirstOrDefault()?.TotalAmount ?? 0;
            spinResult.reSpinCount = source.Respins?.Counters.FirstOrDefault()?.CurrentAmount ?? 0;

            spinResult.features.Add(new FeatureMessage()
            {
                TriggerType = "JACKPOTS",
                Values = (List<object>)_jackpotFeatureProvider.ConvertJackpotToFeature(source.Jackpots)
            });

            spinResult.features.Add(new FeatureMessage()
            {
                TriggerType = "PERSONAL_JACKPOTS_PRIZE_POOLS",
                Values = (List<object>)_jackpotFeatureProvider.ConvertPersonalJackpotPrizePoolsToFeature(source.PrizePools)
            });

            // The message carries a flag set to true and the original max bet from the model.
            if (source.DynamicMaxBet is not null)
            {
                spinResult.features.Add(new FeatureMessage
                {
                    TriggerType = "DYNAMIC_MAX_BETS",
                    Values = new()
                    {
                        new DynamicMaxBetInfo(true, source.DynamicMaxBet.OriginalMaxBet)
                    }
                });
            }
        }
    }
}
