/*
 * Turns a Slot442MaasStartGameModel into the Slots.Common StartGameResponse. Map builds one bet
 * feature per available bet and fills fixed table values and user level and status from the game
 * session. It then builds a last spin result holding reels, the bet matching LastBet, free spin
 * totals and the first respin counter. When a dynamic max bet exists, a DYNAMIC_MAX_BETS feature
 * message is added to that result.
 */
using System.Linq;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Slot.Slot442.Model;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using StartGameResponse = Slots.Common.API.Model.Machine.StartGameResponse;
using FeatureMessage = ReelsEngine.BaseGame.ReelNetAPI.FeatureMessage;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Providers.StartGame
{
    public class Slot442StartGameResponseProvider : IProvider<Slot442MaasStartGameModel, StartGameResponse>
    {
        #region Private Fields

        private readonly IGameSession _gameSession;

        #endregion Private Fields

        #region Public Constructors

        public Slot442StartGameResponseProvider(IGameSession gameSession)
        {
            _gameSession = gameSession;
        }

        #endregion Public Constructors

        #region Public Methods

        public StartGameResponse ConvertObject(Slot442MaasStartGameModel obj)
        {
            var retVal = new StartGameResponse();
            Map(obj, retVal);

            return retVal;
        }

        public void Map(Slot442MaasStartGameModel source, StartGameResponse target)
        {
            var betId = 0;
            // betId is incremented inside the Select, and ToList runs it once in order, so ids
            // follow the bet order. For example, bets 100, 200 and 500 get ids 0, 1 and 2.
            target.gameFeatures = source.Bets.Select(b =>
            {
                var f = new GameFeature { value = b, id = betId++, type = GameFeatureType.Bet.ToString() };
                return f;
            })
                .ToList();

            target.linesCount = 1;
            target.bonusGameCompleted = true;
            target.payTable = new System.Collections.Generic.List<PaytableItem>();
            target.userLevel = _gameSession.UserLevel;
            target.userStatus = _gameSession.UserStatus;
            var last = new SpinResult();
            // If LastBet matches no listed bet value, the last spin gets an empty GameFeature
            // instead of null.
            var bet = target.gameFeatures.FirstOrDefault(i => i.value == source.LastBet) ?? new GameFeature();
            last.betMultiplier = new GameFeature();
            last.features = new System.Collections.Generic.List<FeatureMessage>();
            last.viewReels = source.ViewReels;
            last.bet = bet;
            target.lastSpinResult = last;

            last.totalFreeSpins = source.FreeSpins?.TotalFreeSpinAmount ?? 0;
            last.freeSpinsAmount = source.AccumulatedWin;
            last.freeSpins = source.FreeSpins?.CurrentFreeSpinAmount ?? 0;
            // Only the first respin counter is read. An empty Counters list yields zero values.
            last.reSpinModeId = source.Respins?.Counters.FirstOrDefault()?.Id ?? 0;
            last.totalReSpins = source.Respins?.Counters.FirstOrDefault()?.TotalAmount ?? 0;
            last.reSpinCount = source.Respins?.Counters.FirstOrDefault()?.CurrentAmount ?? 0;

            // DynamicMaxBet is non-null only when the route provider saw HigherMaxBet. The message
            // carries true and the original max bet.
            if (source.DynamicMaxBet != null)
            {
                last.features.Add(new FeatureMessage
                {
                    TriggerType = "DYNAMIC_MAX_BETS",
                    Values = new System.Collections.Generic.List<object>(new[]
                    {
                        new DynamicMaxBetInfo(
                            true,
                            source.DynamicMaxBet.OriginalMaxBet)
                    })
                });
            }
        }

        #endregion Public Methods
    }
}
