/*
 * Converts the game's internal spin model into the shared SpinResponse read by common slot code.
 * ConvertObject creates a fresh response and delegates to Map. Map copies reels, wins, bet and
 * free spin counters, and derives the free-spin-begin and scatter flags. It then fills the respin
 * fields, first from won respin rewards and then from live counters, and appends one personal
 * jackpot prize pool feature.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.ReelNetAPI.Model;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Provider;
using ZALVETIA.Machines.Slot.Slot.Slot417.Api.Dto.ReSpin;
using ZALVETIA.Machines.Slot.Slot.Slot417.Model;
using Evtero.Ext;
using FeatureMessage = ReelsEngine.BaseGame.ReelNetAPI.FeatureMessage;
using FreeSpin = ReelsEngine.BaseGame.ReelNetAPI.FreeSpin;

namespace ZALVETIA.Machines.Slot.Slot.Slot417.Providers.Spin
{
    public class Slot417MaasSpinResponseProvider : IProvider<Slot417MaasSpinModel, SpinResponse>
    {
        private readonly JackpotFeatureProvider _jackpotFeatureProvider;
        
        public Slot417MaasSpinResponseProvider(
            JackpotFeatureProvider jackpotFeatureProvider)
        {
            _jackpotFeatureProvider = jackpotFeatureProvider;
        }

        public SpinResponse ConvertObject(Slot417MaasSpinModel obj)
        {
            var spinResponse = new SpinResponse();
            Map(obj, spinResponse);
            return spinResponse;
        }

        public void Map(Slot417MaasSpinModel source, SpinResponse target)
        {
            // Each response enables the level experience flow and disables the extra-win flow.
            target.AsyncFlows = new AsyncFlowModel
            {
                LevelExperience = true,
                ExtraWin = false
            };
            
            target.ViewReels = source.ViewReels;
            target.WinType = source.WinType.String();
            target.WinLines = source.WinLines;
            target.WinAmount = source.WinAmount;
            target.CollapsingWinAmount = source.WinAmount;
            // Bet is narrowed to int for the shared bet type.
            target.Bet = new ReelsEngine.BaseGame.ReelNetAPI.Bet {Value = (int)source.Bet};
            target.CurrentFreeSpins = source.CurrentFreeSpinCount;
            target.TotalFreeSpins = source.TotalFreeSpinCount;
            target.FreeSpinsAmount = source.FreeSpinAccumulatedWin;
            // IsBegin needs free spins plus either a full count or newly won spins. For example,
            // current 10 of total 10 gives true; current 7 of 10 with no new spins gives false;
            // the same with 5 new spins gives true.
            target.FreeSpins = new FreeSpin
            {
                Count = source.CurrentFreeSpinCount,
                IsBegin = source.IsAnyFreeSpins && (source.CurrentFreeSpinCount == source.TotalFreeSpinCount || source.NewFreeSpinCount > 0),
            };
            // The scatter flag starts from newly won free spins and may be raised again by the
            // respin block below.
            target.IsScatter = source.NewFreeSpinCount > 0;
            target.Features = new List<FeatureMessage>();
            
            // Won respins set the mode and count from the first reward only.
            if (source.RespinsWon?.Rewards != null && source.RespinsWon.Rewards.Any())
            {
                target.ReSpinModeId = source.RespinsWon.Rewards[0].ModeId;
                target.ReSpinCount = source.RespinsWon.Rewards[0].Amount;
            }
            
            // Runs after the won-respins block, so live counters overwrite its mode and count when
            // both are present.
            if (source.Respins != null && source.Respins.Counters.Any())
            {
                target.ReSpinModeId = source.Respins.Counters[0].Id;
                target.ReSpinCount = source.Respins.Counters[0].CurrentAmount;
                target.TotalReSpins = source.Respins.Counters[0].TotalAmount;
                target.ReSpinAccumulatedWinAmount = source.ReSpinAccumulatedWin;

                // Respins are exhausted here (total above zero, current zero). The && binds
                // tighter than ||, so scatter is also set when free spins exist and sit at full
                // count, for example 10 of 10.
                if (target.TotalReSpins > 0 && target.ReSpinCount == 0)
                {
                    target.IsScatter = target.IsScatter || source.TotalFreeSpinCount > 0 && source.CurrentFreeSpinCount == source.TotalFreeSpinCount;
                }
            }   
            
            // Appended on every spin, whether or not respins or free spins are present, so the
            // features list always holds this one entry.
            target.Features.Add(new FeatureMessage
            {
                TriggerType = "PERSONAL_JACKPOTS_PRIZE_POOLS",
                Values = (List<object>)_jackpotFeatureProvider.ConvertPersonalJackpotPrizePoolsToFeature(source.PrizePools)
            });
        }
    }
}
