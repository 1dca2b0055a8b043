/*
 * Builds the common StartGameResponse from a Slot450 start-game model. Each bet in the model
 * becomes a Bet game feature with ids counting from 0. The last spin result is rebuilt from the
 * saved reels, last bet, free-spin counts and accumulated win. A pending wheel marks the bonus
 * game unfinished, dynamic max-bet data adds a DYNAMIC_MAX_BETS feature, and a JACKPOTS feature is
 * appended in every case. User level and status come from the game session rather than the model.
 */
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Slot.Slot336.Api.Dto.StartGame;
using ZALVETIA.Machines.Slot.Slot.Slot450.Model;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.API.Model.Machine.Jackpot;
using System.Linq;
using StartGameResponse = Slots.Common.API.Model.Machine.StartGameResponse;
using FeatureMessage = ReelsEngine.BaseGame.ReelNetAPI.FeatureMessage;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Providers.StartGame
{
    public class Slot450StartGameResponseProvider : IProvider<Slot450MaasStartGameModel, StartGameResponse>
    {
        private readonly IGameSession _gameSession;

        public Slot450StartGameResponseProvider(IGameSession gameSession)
        {
            _gameSession = gameSession;
        }

        public StartGameResponse ConvertObject(Slot450MaasStartGameModel obj)
        {
            var response = new StartGameResponse();
            Map(obj, response);
            return response;
        }

        public void Map(Slot450MaasStartGameModel source, StartGameResponse target)
        {
            // Ids follow list order: bets [100, 200, 500] become features with ids 0, 1 and 2,
            // because the increment runs inside the lambda as ToList enumerates.
            var betId = 0;
            target.gameFeatures = source.Bets.Select(x => new GameFeature
            {
                id = betId++,
                type = GameFeatureType.Bet.ToString(),
                value = x
            }).ToList();
            // Fixed defaults of one line, a completed bonus and an empty pay table;
            // bonusGameCompleted is set back to false below when a wheel is present.
            target.linesCount = 1;
            target.bonusGameCompleted = true;
            target.payTable = new();
            target.userLevel = _gameSession.UserLevel;
            target.userStatus = _gameSession.UserStatus;

            var spin = new SpinResult();
            // The last bet is matched by value; if no bet equals LastBet, a blank GameFeature is
            // used, so spin.bet is not null.
            var lastBet = target.gameFeatures.FirstOrDefault(i => i.value == source.LastBet) ?? new GameFeature();
            spin.betMultiplier = new GameFeature();
            spin.features = new();
            spin.viewReels = source.ViewReels;
            spin.bet = lastBet;
            target.lastSpinResult = spin;

            // Missing free-spin data gives counts of 0; freeSpinsAmount receives the accumulated
            // win rather than a spin count.
            spin.totalFreeSpins = source.FreeSpins?.TotalFreeSpinAmount ?? 0;
            spin.freeSpinsAmount = source.AccumulatedWin;
            spin.freeSpins = source.FreeSpins?.CurrentFreeSpinAmount ?? 0;

            if (source.Wheel != null)
            {
                target.bonusGameCompleted = false;
            }

            // The feature is added only when the model carries dynamic max-bet data, and it passes
            // the original max bet on.
            if (source.DynamicMaxBet != null)
            {
                spin.features.Add(new FeatureMessage
                {
                    TriggerType = "DYNAMIC_MAX_BETS",
                    Values = new()
                    {
                        new DynamicMaxBetInfo(true, source.DynamicMaxBet.OriginalMaxBet)
                    }
                });
            }

            // Added after the dynamic max-bet feature, so JACKPOTS is the last entry in the
            // features list.
            AddJackpotFeature(spin, ConvertJackpotToFeature(source.Jackpots));
        }

        /// <summary>
        /// The source type comes from the Slot336 DTO namespace; each jackpot's id and its
        /// multiplier, cast to long, become one JackpotItemMessage, in source order.
        /// </summary>
        private JackpotMessage ConvertJackpotToFeature(ZALVETIA.Machines.Slot.Slot.Slot336.Api.Dto.StartGame.Slot336MaasJackpots sourceJackpots)
        {
            var jackpotMessage = new JackpotMessage
            {
                Jackpots = new System.Collections.Generic.List<JackpotItemMessage>()
            };

            foreach (var jackpot in sourceJackpots.JackpotsInfo)
            {
                jackpotMessage.Jackpots.Add(new JackpotItemMessage
                {
                    Id = jackpot.JackpotId,
                    Value = (long)jackpot.Multiplier
                });
            }

            return jackpotMessage;
        }

        /// <summary>
        /// Wraps the message in a JACKPOTS feature even when its jackpot list is empty.
        /// </summary>
        private void AddJackpotFeature(SpinResult spin, JackpotMessage jackpot)
        {
            spin.features.Add(new FeatureMessage
            {
                TriggerType = "JACKPOTS",
                Values = new()
                {
                    jackpot
                }
            });
        }
    }
}
