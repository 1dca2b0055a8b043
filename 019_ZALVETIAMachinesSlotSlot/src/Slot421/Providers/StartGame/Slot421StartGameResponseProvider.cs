/*
 * Builds the StartGameResponse for the client from the start-game model. Bets become numbered bet
 * features. A last-spin result is assembled with the selected bet, reels and free-spin counters.
 * Game-session data supplies the user level and status, and jackpots are attached as a feature
 * when present.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Provider;
using ZALVETIA.Machines.Slot.Slot.Slot421.Model;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using FeatureMessage = ReelsEngine.BaseGame.ReelNetAPI.FeatureMessage;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.Providers.StartGame
{
    public class Slot421StartGameResponseProvider : IProvider<Slot421MaasStartGameModel, StartGameResponse>
    {
        private readonly IGameSession _gameSession;
        private readonly JackpotFeatureProvider _jackpotFeatureProvider;

        public Slot421StartGameResponseProvider(IGameSession gameSession, JackpotFeatureProvider jackpotFeatureProvider )
        {
            _gameSession = gameSession;
            _jackpotFeatureProvider = jackpotFeatureProvider;
        }

        public StartGameResponse ConvertObject(Slot421MaasStartGameModel obj)
        {
            var response = new StartGameResponse();
            Map(obj, response);
            return response;
        }

        public void Map(Slot421MaasStartGameModel source, StartGameResponse target)
        {
            // The counter is captured by the lambda and advances as ToList enumerates, so ids
            // follow list order. Bets [100, 200, 500] get ids 0, 1 and 2.
            var betId = 0;
            target.gameFeatures = source.Bets
                .Select(b => new GameFeature { value = b, id = betId++, type = GameFeatureType.Bet.ToString() })
                .ToList();
            // The line count is fixed at 1.
            target.linesCount = 1;
            // Starts as completed and is flipped to false below only when a wheel is pending.
            target.bonusGameCompleted = true;
            target.payTable = source.PayTable;
            target.userLevel = _gameSession.UserLevel;
            target.userStatus = _gameSession.UserStatus;
                
            var spin = new SpinResult();
            // The first feature whose value equals LastBet is chosen; if LastBet is not among the
            // bets, an empty GameFeature is used instead.
            var selectedBet = target.gameFeatures.FirstOrDefault(i => i.value == source.LastBet) ?? new GameFeature();

            spin.betMultiplier = new GameFeature();
            spin.features = new List<FeatureMessage>();
            spin.viewReels = source.ViewReels;
            spin.bet = selectedBet;
            target.lastSpinResult = spin;

            spin.totalFreeSpins = source.FreeSpins?.TotalFreeSpinAmount ?? 0;
            // The free-spin amount shown is the accumulated win from the start-game model.
            spin.freeSpinsAmount = source.AccumulatedWin;
            spin.freeSpins = source.FreeSpins?.CurrentFreeSpinAmount ?? 0;

            if (source.Wheel != null)
            {
                target.bonusGameCompleted = false;
            }

            // Jackpot values go in only when the model carries jackpots; otherwise the feature
            // list stays empty.
            if (source.Jackpots != null)
            {
                spin.features.Add(new FeatureMessage
                {
                    TriggerType = "JACKPOTS",
                    Values = _jackpotFeatureProvider.ConvertJackpotToFeature(source.Jackpots),
                });
            }
        }
    }
}
