/*
 * Flattens the spin model into the client SpinResponse. It copies the reels, wins, bet and
 * free-spin and re-spin counters, and derives the free-spin start flag and the scatter flag from
 * the counters. ConvertObject wraps Map with a new response.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.ReelNetAPI.Model;
using ZALVETIA.Machines.Slot.Slot.Slot409.Model;
using Evtero.Ext;
using SpinResponse = ZALVETIA.Machines.Core.ReelNetAPI.SpinResponse;
using Bet = ReelsEngine.BaseGame.ReelNetAPI.Bet;
using FeatureMessage = ReelsEngine.BaseGame.ReelNetAPI.FeatureMessage;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.Providers.Spin
{
    public class Slot409MaasSpinResponseProvider : IProvider<Slot409MaasSpinModel, SpinResponse>
    {
        public SpinResponse ConvertObject(Slot409MaasSpinModel obj)
        {
            var response = new SpinResponse();
            Map(obj, response);
            return response;
        }

        public void Map(Slot409MaasSpinModel source, SpinResponse target)
        {
            target.AsyncFlows = new AsyncFlowModel
            {
                LevelExperience = true,
                ExtraWin = false,
            };
            target.ViewReels = source.ViewReels;
            target.WinType = source.WinType.String();
            target.WinLines = source.WinLines;
            target.WinAmount = source.WinAmount;
            // CollapsingWinAmount mirrors the plain win amount.
            target.CollapsingWinAmount = source.WinAmount;
            // The model's bet is narrowed to int by this cast.
            target.Bet = new Bet { Value = (int)source.Bet };
            target.CurrentFreeSpins = source.CurrentFreeSpinCount;
            target.TotalFreeSpins = source.TotalFreeSpinCount;
            target.FreeSpinsAmount = source.ReSpinsFreeSpinsWinAmount;
            // IsBegin is true only when free spins exist and either the current count equals the
            // total (10 of 10) or new free spins were won; 7 of 10 with no new spins gives false.
            target.FreeSpins = new ReelsEngine.BaseGame.ReelNetAPI.FreeSpin
            {
                Count = source.CurrentFreeSpinCount,
                IsBegin = source.IsAnyFreeSpins && (source.CurrentFreeSpinCount == source.TotalFreeSpinCount ||
                                                    source.NewFreeSpinCount > 0)
            };
            // The scatter flag means that this spin awarded new free spins.
            target.IsScatter = source.NewFreeSpinCount > 0;
            target.Features = new List<FeatureMessage>();
            target.ReSpinCount = source.ReSpinCount;
            target.TotalReSpins = source.ReSpinTotalAmount;
            // Carries the mode id mapped from RespinMode, which is 0 when the response had none.
            target.ReSpinModeId = source.RespinMode;
        }
    }
}
