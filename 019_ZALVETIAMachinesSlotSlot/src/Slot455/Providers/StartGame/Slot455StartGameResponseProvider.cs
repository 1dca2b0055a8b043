/*
 * Builds the common start-game response from the start-game model. The available bets become bet
 * features numbered from 0. The last spin result is rebuilt from the model's reels and its
 * free-spin and respin state, and the last bet is looked up among the bet features by value.
 * Feature messages for dynamic max bet, jackpots and personal jackpot prize pools are appended to
 * that last spin result. Player level and status come from the game session rather than the model.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Provider;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.PersonalJackpotModule.Providers;
using ZALVETIA.Machines.Slot.Slot.Slot455.Model;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.API.Model.Machine.Jackpot;
using FeatureMessage = ReelsEngine.BaseGame.ReelNetAPI.FeatureMessage;

namespace ZALVETIA.Machines.Slot.Slot.Slot455.Providers.StartGame
{
  public class Slot455StartGameResponseProvider : IProvider<Slot455MaasStartGameModel, Slots.Common.API.Model.Machine.StartGameResponse>
  {
    private readonly IGameSession _gameSession;
    private readonly JackpotFeatureProvider _jackpotFeatureProvider;

    public Slot455StartGameResponseProvider(IGameSession gameSession, JackpotFeatureProvider jackpotFeatureProvider)
    {
      _gameSession = gameSession;
      _jackpotFeatureProvider = jackpotFeatureProvider;
    }

    public Slots.Common.API.Model.Machine.StartGameResponse ConvertObject(Slot455MaasStartGameModel obj)
    {
      Slots.Common.API.Model.Machine.StartGameResponse response = new Slots.Common.API.Model.Machine.StartGameResponse();
      Map(obj, response);
      return response;
    }

    public void Map(Slot455MaasStartGameModel source, Slots.Common.API.Model.Machine.StartGameResponse target)
    {
      // The lambda captures betId and increments it once per bet. ToList runs the query once, so
      // bets [100, 200, 500] get ids 0, 1 and 2 in list order.
      int betId = 0;
      target.gameFeatures =
        source.Bets.Select(b => new GameFeature { value = b, id = betId++, type = GameFeatureType.Bet.ToString() })
          .ToList();
      // The line count, bonus completion flag and empty pay table are fixed values, not read from
      // the model.
      target.linesCount = 1;
      target.bonusGameCompleted = true;
      target.payTable = new List<PaytableItem>();

      target.userLevel = _gameSession.UserLevel;
      target.userStatus = _gameSession.UserStatus;

      SpinResult result = new SpinResult();
      // The last bet is matched by value against the bet features. If nothing matches, an empty
      // GameFeature is used below instead of null.
      GameFeature bet = target.gameFeatures.FirstOrDefault(i => i.value == source.LastBet);
      result.betMultiplier = new GameFeature();
      result.features = new List<FeatureMessage>();
      result.viewReels = source.ViewReels;
      result.bet = bet ?? new GameFeature();

      target.lastSpinResult = result;
      // Missing free-spin data yields 0 for both free-spin counts.
      result.totalFreeSpins = source.FreeSpins?.TotalFreeSpinAmount ?? 0;
      result.freeSpinsAmount = source.AccumulatedWin;
      result.freeSpins = source.FreeSpins?.CurrentFreeSpinAmount ?? 0;
      // Only the first respin counter is read. A non-null Respins with an empty Counters list
      // yields zero, as in the spin provider.
      result.reSpinModeId = source.Respins?.Counters.FirstOrDefault()?.Id ?? 0;
      result.totalReSpins = source.Respins?.Counters.FirstOrDefault()?.TotalAmount ?? 0;
      result.reSpinCount = source.Respins?.Counters.FirstOrDefault()?.CurrentAmount ?? 0;

      // The dynamic max bet feature is added only when the model has one, and it then comes before
      // the jackpot features in the list.
      if (source.DynamicMaxBet != null)
      {
        result.features.Add(new FeatureMessage
        {
          TriggerType = "DYNAMIC_MAX_BETS",
          Values = new List<object>() { new DynamicMaxBetInfo(true, source.DynamicMaxBet.OriginalMaxBet) }
        });
      }

      // The jackpot and prize-pool features are always added, whatever their sources hold, so the
      // list has two or three entries.
      result.features.Add(new FeatureMessage
      {
        TriggerType = "JACKPOTS",
        Values = _jackpotFeatureProvider.ConvertJackpotToFeature(source.Jackpots)
      });
      result.features.Add(new FeatureMessage
      {
        TriggerType = "PERSONAL_JACKPOTS_PRIZE_POOLS",
        Values = _jackpotFeatureProvider.ConvertPersonalJackpotPrizePoolsToFeature(source.PrizePools)
      });
    }

    private JackpotMessage ConvertJackpotToFeature(
      Slot336.Api.Dto.StartGame.Slot336MaasJackpots sourceJackpots)
    {
      var jackpot = new JackpotMessage
      {
        Jackpots = new List<JackpotItemMessage>()
      };

      foreach (var jackpotSource in sourceJackpots.JackpotsInfo)
      {
        jackpot.Jackpots.Add(new JackpotItemMessage
        {
          Id = jackpotSource.JackpotId,
          Value = jackpotSource.Multiplier
        });
      }

      return jackpot;
    }

    private void AddJackpotFeature(SpinResult spin, JackpotMessage jackpot)
    {
      spin.features.Add(new FeatureMessage()
      {
        TriggerType = "JACKPOTS",
        Values = new List<object>() { jackpot }
      });
    }
  }
}
