/*
 * Builds the client StartGameResponse from the start game model. Bets become numbered TotalBet
 * game features, and the user level and status come from the game session. A lastSpinResult is
 * assembled so the client can restore free-spin and re-spin state. The last bet is looked up among
 * the features just built, so they must exist before that lookup.
 */
using ZALVETIA.Machines.Core.ReelNetAPI;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Slot.Slot.Slot409.Model;
using ZALVETIA.Machines.Shared.Maas.Model.Bet;
using Evtero.Ext;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using StartGameResponse = Slots.Common.API.Model.Machine.StartGameResponse;
using FeatureMessage = ReelsEngine.BaseGame.ReelNetAPI.FeatureMessage;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.Providers.StartGame
{
    public class Slot409StartGameResponseProvider : IProvider<Slot409MaasStartGameModel, StartGameResponse>
    {
        private readonly IGameSession _gameSession;

        public Slot409StartGameResponseProvider(IGameSession gameSession)
        {
            _gameSession = gameSession;
        }

        public StartGameResponse ConvertObject(Slot409MaasStartGameModel obj)
        {
            StartGameResponse response = new StartGameResponse();
            Map(obj, response);
            return response;
        }

        public void Map(Slot409MaasStartGameModel source, StartGameResponse target)
        {
            // The lambda captures betId and increments it for each element while ToList
            // enumerates; bets [100, 500, 1000] get ids 0, 1 and 2 in that order.
            var betId = 0;
            target.gameFeatures = source.Bets.Select(b => new GameFeature
            {
                value = b,
                id = betId++,
                type = GameFeatureType.TotalBet.ToString(),
            }).ToList();

            target.linesCount = 1;
            target.bonusGameCompleted = true;
            target.payTable = source.PayTable;
            target.userLevel = _gameSession.UserLevel;
            target.userStatus = _gameSession.UserStatus;

            // typedBetValue is set only when a TypedBet exists and its Mode parses to TYPED_BET,
            // with REGULAR as the parse fallback.
            if (source.TypedBet != null && source.TypedBet.Mode.ParseValuedEnum(BetType.REGULAR) == BetType.TYPED_BET)
            {
                target.typedBetValue = source.TypedBet.Value;
            }

            // Takes the first feature whose value equals LastBet; if none matches, an empty
            // GameFeature is used so that bet is never null.
            var dynamicBet = target.gameFeatures.FirstOrDefault(i => i.value == source.LastBet) ??
                             new GameFeature();

            var spinResult = new SpinResult
            {
                betMultiplier = new GameFeature(),
                features = new List<FeatureMessage>(),
                viewReels = source.ViewReels,
                bet = dynamicBet
            };
            // The result is attached before its counters are filled; because it is the same
            // object, the assignments below still reach the response.
            target.lastSpinResult = spinResult;

            spinResult.totalFreeSpins = source.FreeSpins?.TotalFreeSpinAmount ?? 0;
            spinResult.freeSpins = source.FreeSpins?.CurrentFreeSpinAmount ?? 0;
            spinResult.freeSpinsAmount = source.ReSpinsFreeSpinsWinAmount;
            spinResult.reSpinCount = source.ReSpinCount;
            spinResult.totalReSpins = source.ReSpinTotalAmount;
            spinResult.reSpinModeId = source.RespinMode;

            // A non-null dynamic max bet adds a DYNAMIC_MAX_BETS feature that carries the original
            // max bet.
            if (source.DynamicMaxBet != null)
            {
                spinResult.features.Add(new FeatureMessage
                {
                    TriggerType = "DYNAMIC_MAX_BETS",
                    Values = new List<object> {
                        new DynamicMaxBetInfo(true, source.DynamicMaxBet.OriginalMaxBet)
                    },
                });
            }
        }
    }
}
