/*
 * Turns the internal spin model into the client-facing SpinResponse. Most fields are copied
 * directly. Free-spin state is combined into a FreeSpin block and a scatter flag. Respin state
 * comes from newly won respins, from the running respin counters, or from both, with the counters
 * taking precedence. Personal jackpot prize pools become a feature message only when present.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.ReelNetAPI.Model;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Provider;
using ZALVETIA.Machines.Slot.Slot.Slot455.Api.Dto.ReSpin;
using ZALVETIA.Machines.Slot.Slot.Slot455.Model;
using Evtero.Ext;
using Bet = ReelsEngine.BaseGame.ReelNetAPI.Bet;
using FeatureMessage = ReelsEngine.BaseGame.ReelNetAPI.FeatureMessage;
using FreeSpin = ReelsEngine.BaseGame.ReelNetAPI.FreeSpin;

namespace ZALVETIA.Machines.Slot.Slot.Slot455.Providers.Spin
{
  public class Slot455MaasSpinResponseProvider : IProvider<Slot455MaasSpinModel, SpinResponse>
  {
    private readonly JackpotFeatureProvider _jackpotFeatureProvider;

    public Slot455MaasSpinResponseProvider(JackpotFeatureProvider jackpotFeatureProvider)
    {
      _jackpotFeatureProvider = jackpotFeatureProvider;
    }
   
    public SpinResponse ConvertObject(Slot455MaasSpinModel obj)
    {
      SpinResponse response = new SpinResponse();
      Map(obj, response);
      return response;
    }

    public void Map(Slot455MaasSpinModel source, SpinResponse target)
    {
      // The async flow flags are fixed whatever the spin produced: level experience is on and
      // extra win is off.
      target.AsyncFlows = new AsyncFlowModel()
      {
        LevelExperience = true,
        ExtraWin = false,
      };
      target.ViewReels = source.ViewReels;
      target.WinType = source.WinType.String();
      target.WinLines = source.WinLines;
      target.WinAmount = source.WinAmount;
      target.CollapsingWinAmount = source.CollapsingWinAmount;
      target.Bet = new Bet()
      {
        Value = (int)source.Bet
      };
      target.CurrentFreeSpins = source.CurrentFreeSpinCount;
      target.TotalFreeSpins = source.TotalFreeSpinCount;
      target.FreeSpinsAmount = source.FreeSpinAccumulatedWin;
      // IsBegin is true only during free spins, and only when the current count equals the total
      // (for example 10 of 10) or this spin added new free spins.
      target.FreeSpins = new FreeSpin()
      {
        Count = source.CurrentFreeSpinCount,
        IsBegin = source.IsAnyFreeSpins && ((source.CurrentFreeSpinCount == source.TotalFreeSpinCount) || source.NewFreeSpinCount > 0),
      };
      // The scatter flag is derived only from newly won free spins, not from the reels.
      target.IsScatter = source.NewFreeSpinCount > 0;
      target.Features = new List<FeatureMessage>();
      
      // Newly won respins set the mode and count from the first reward. If active counters also
      // exist, the block below overwrites both with the first counter's values.
      if (source.RespinsWon != null)
      {
        target.ReSpinModeId = source.RespinsWon.Rewards[0].ModeId;
        target.ReSpinCount = source.RespinsWon.Rewards[0].Amount;
      }

      if (source.Respins != null && source.Respins.Counters.Any())
      {
        target.ReSpinModeId = source.Respins.Counters[0].Id;
        target.ReSpinCount = source.Respins.Counters[0].CurrentAmount;
        target.TotalReSpins = source.Respins.Counters[0].TotalAmount;
      }
      // A missing accumulated respin win is reported as 0.
      target.ReSpinAccumulatedWinAmount = source.ReSpinAccumulatedWin?.Value ?? 0;

      // The prize-pool feature is added only when the model carries prize pools, so Features can
      // stay empty.
      if (source.PrizePools != null)
      {
        target.Features.Add(new FeatureMessage()
        {
          TriggerType = "PERSONAL_JACKPOTS_PRIZE_POOLS",
          Values = _jackpotFeatureProvider.ConvertPersonalJackpotPrizePoolsToFeature(source.PrizePools),
        });   
      }
    }
  }
}
