/*
 * Builds the client SpinResponse from a Slot442MaasSpinModel. Map copies reels, wins, bet and free
 * spin counters, sets fixed async flow flags and an empty feature list, and derives the free spin
 * start flag. Respin mode and count come from the won rewards, or from the current respin counters
 * when those exist.
 */
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.ReelNetAPI.Model;
using ZALVETIA.Machines.Slot.Slot.Slot442.Model;
using System.Linq;
using Evtero.Ext;
using FeatureMessage = ReelsEngine.BaseGame.ReelNetAPI.FeatureMessage;
using FreeSpin = ReelsEngine.BaseGame.ReelNetAPI.FreeSpin;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Providers.Spin
{
    public class Slot442MaasSpinResponseProvider : IProvider<Slot442MaasSpinModel, Core.ReelNetAPI.SpinResponse>
    {
        public SpinResponse ConvertObject(Slot442MaasSpinModel obj)
        {
            var retVal = new SpinResponse();
            Map(obj, retVal);

            return retVal;
        }
        public void Map(Slot442MaasSpinModel source, SpinResponse target)
        {
            target.AsyncFlows = new AsyncFlowModel { LevelExperience = true, ExtraWin = false };
            target.ViewReels = source.ViewReels;
            target.WinType = source.WinType.String();
            target.WinLines = source.WinLines;
            target.WinAmount = source.WinAmount;
            target.CollapsingWinAmount = source.CollapsingWinAmount;
            target.Bet = new ReelsEngine.BaseGame.ReelNetAPI.Bet { Value = (int)source.Bet };
            target.CurrentFreeSpins = source.CurrentFreeSpinCount;
            target.TotalFreeSpins = source.TotalFreeSpinCount;
            target.FreeSpinsAmount = source.FreeSpinAccumulatedWin;
            // IsBegin needs free spins to be active, and either the counter still at its total or
            // new spins just won. For example, current 10 of total 10 gives true, 7 of 10 with 3
            // new gives true, and 7 of 10 with none new gives false. IsScatter then mirrors this
            // flag.
            target.FreeSpins = new FreeSpin
            {
                Count = source.CurrentFreeSpinCount,
                IsBegin = source.IsAnyFreeSpins && (source.CurrentFreeSpinCount == source.TotalFreeSpinCount ||
                                                   source.NewFreeSpinCount > 0)
            };
            target.IsScatter = target.FreeSpins.IsBegin;
            target.Features = new System.Collections.Generic.List<FeatureMessage>();

            // Respin counters are applied after RespinsWon, so when both are present the counter's
            // id and current amount overwrite the reward's values. Only the counter block sets
            // TotalReSpins.
            if (source.RespinsWon != null)
            {
                target.ReSpinModeId = source.RespinsWon.Rewards.First().ModeId;
                target.ReSpinCount = source.RespinsWon.Rewards.First().Amount;
            }

            if (source.Respins != null && source.Respins.Counters.Any())
            {
                target.ReSpinModeId = source.Respins.Counters.First().Id;
                target.ReSpinCount = source.Respins.Counters.First().CurrentAmount;
                target.TotalReSpins = source.Respins.Counters.First().TotalAmount;
            }
        }
    }
}
