/*
 * Builds the common StartGameResponse from the Slot424 start game model. Bets become numbered bet
 * features, and the last bet is looked up among them by value. A SpinResult carrying reels, free
 * spin, respin and paytable data is attached as the last spin result. User level and status come
 * from the injected game session rather than from the model. A DYNAMIC_MAX_BETS feature is added
 * only when the model carries a dynamic max bet, while a JACKPOTS feature is added on every call.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Slot.Slot336.Api.Dto.StartGame;
using ZALVETIA.Machines.Slot.Slot.Slot424.Model;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.API.Model.Machine.Jackpot;
using StartGameResponse = Slots.Common.API.Model.Machine.StartGameResponse;
using FeatureMessage = ReelsEngine.BaseGame.ReelNetAPI.FeatureMessage;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.Providers.StartGame
{
    public class Slot424StartGameResponseProvider : IProvider<Slot424MaasStartGameModel, StartGameResponse>
    {
        private readonly IGameSession _gameSession;

        public Slot424StartGameResponseProvider(IGameSession gameSession)
        {
            _gameSession = gameSession;
        }

        public StartGameResponse ConvertObject(Slot424MaasStartGameModel obj)
        {
            var result = new StartGameResponse();
            Map(obj, result);

            return result;
        }

        public void Map(Slot424MaasStartGameModel source, StartGameResponse target)
        {
            // Ids follow list order starting at 0, so bets 100, 200 and 500 get ids 0, 1 and 2;
            // the lambda captures the counter, and it advances as ToList enumerates.
            var betId = 0;
            target.gameFeatures = source.Bets
                .Select(b => new GameFeature
                {
                    id = betId++,
                    type = GameFeatureType.Bet.ToString(),
                    value = b
                })
                .ToList();

            target.linesCount = 1;
            target.bonusGameCompleted = true;
            target.payTable = new List<PaytableItem>();

            target.userLevel = _gameSession.UserLevel;
            target.userStatus = _gameSession.UserStatus;
            var spinInfo = new SpinResult();
            // Matching is by bet value; when the last bet is not in the list, an empty GameFeature
            // is used instead of null.
            var lastBet = target.gameFeatures.FirstOrDefault(i => i.value == source.LastBet) ?? new GameFeature();

            spinInfo.betMultiplier = new GameFeature();
            spinInfo.features = new List<FeatureMessage>();
            spinInfo.viewReels = source.ViewReels;
            spinInfo.bet = lastBet;
            target.lastSpinResult = spinInfo;

            spinInfo.totalFreeSpins = source.FreeSpins?.TotalFreeSpinAmount ?? 0;
            spinInfo.freeSpinsAmount = source.AccumulatedWin;
            spinInfo.freeSpins = source.FreeSpins?.CurrentFreeSpinAmount ?? 0;
            // Only the first respin counter is read. A respin object with an empty counter list
            // yields zero values.
            spinInfo.reSpinModeId = source.Respins?.Counters.FirstOrDefault()?.Id ?? 0;
            spinInfo.totalReSpins = source.Respins?.Counters.FirstOrDefault()?.TotalAmount ?? 0;
            spinInfo.reSpinCount = source.Respins?.Counters.FirstOrDefault()?.CurrentAmount ?? 0;
            // This replaces the empty paytable assigned earlier with the model's list.
            target.payTable = source.PayTable;  

            if (source.DynamicMaxBet is not null)
            {
                spinInfo.features.Add(new FeatureMessage
                {
                    TriggerType = "DYNAMIC_MAX_BETS",
                    Values = new List<object>
                    {
                        new DynamicMaxBetInfo(true, source.DynamicMaxBet.OriginalMaxBet)
                    }
                });
            }
            
            AddJackpotFeature(spinInfo, ConvertJackpotToFeature(source.Jackpots));
        }

        /// <summary>
        /// Turns each jackpot info entry into an item holding its id and its multiplier cast to
        /// long, keeping input order; no entries give an empty Jackpots list.
        /// </summary>
        private JackpotMessage ConvertJackpotToFeature(Slot336MaasJackpots sourceJackpots)
        {
            var jackpotMessage = new JackpotMessage
            {
                Jackpots = new List<JackpotItemMessage>()
            };

            foreach (var jackpotInfo in sourceJackpots.JackpotsInfo)
            {
                var jackpot = new JackpotItemMessage
                {
                    Id = jackpotInfo.JackpotId,
                    Value = (long)jackpotInfo.Multiplier
                };

                jackpotMessage.Jackpots.Add(jackpot);
            }

            return jackpotMessage;
        }

        /// <summary>
        /// Wraps the jackpot message as the single value of a JACKPOTS feature on the spin.
        /// </summary>
        private void AddJackpotFeature(SpinResult spin, JackpotMessage jackpot)
        {
            spin.features.Add(new FeatureMessage
            {
                TriggerType = "JACKPOTS",
                Values = new List<object>
                {
                    jackpot,
                },
            });
        }
    }
}
