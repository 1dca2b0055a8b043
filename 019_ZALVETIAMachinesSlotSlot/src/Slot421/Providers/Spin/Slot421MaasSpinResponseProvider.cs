/*
 * Turns the internal spin model into the reels-engine SpinResponse. Most fields are copied
 * directly from the model. A few flags (free-spin start, scatter, bonus) are derived from the
 * free-spin counters and the wheel.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.ReelNetAPI.Model;
using ZALVETIA.Machines.Slot.Slot.Slot421.Model;
using Evtero.Ext;
using FeatureMessage = ReelsEngine.BaseGame.ReelNetAPI.FeatureMessage;
using FreeSpin = ReelsEngine.BaseGame.ReelNetAPI.FreeSpin;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.Providers.Spin
{
    public class Slot421MaasSpinResponseProvider : IProvider<Slot421MaasSpinModel, SpinResponse>
    {
        public SpinResponse ConvertObject(Slot421MaasSpinModel obj)
        {
            var response = new SpinResponse();
            Map(obj, response);

            return response;
        }

        public void Map(Slot421MaasSpinModel source, SpinResponse target)
        {
            // Every spin gets the same async flow settings: level experience on, extra win off.
            target.AsyncFlows = new AsyncFlowModel()
            {
                LevelExperience = true,
                ExtraWin = false
            }; 
            
            target.ViewReels = source.ViewReels;
            target.WinType = source.WinType.String();
            target.WinLines = source.WinLines;
            target.WinAmount = source.WinAmount;
            // The collapsing win amount is simply the spin's total win.
            target.CollapsingWinAmount = source.WinAmount;
            // The model's bet is narrowed to int by an explicit cast.
            target.Bet = new ReelsEngine.BaseGame.ReelNetAPI.Bet { Value = (int)source.Bet };
            target.CurrentFreeSpins = source.CurrentFreeSpinCount;
            target.TotalFreeSpins = source.TotalFreeSpinCount;
            target.FreeSpinsAmount = source.FreeSpinAccumulatedWin;
            // IsBegin is true only on the first spin of a session. With current 10 and total 10 it
            // is true; with 9 of 10 it is false.
            target.FreeSpins = new FreeSpin()
            {
                Count = source.CurrentFreeSpinCount,
                IsBegin = source.IsAnyFreeSpins && source.CurrentFreeSpinCount == source.TotalFreeSpinCount
            };
            // A scatter needs spins won on this spin and equal counters. Winning 10 with current
            // 10 and total 10 gives true; a retrigger at current 4 and total 20 gives false.
            target.IsScatter = source.NewFreeSpinCount > 0 && source.CurrentFreeSpinCount == source.TotalFreeSpinCount;
            target.Features = new List<FeatureMessage>();
            // The bonus flag depends only on a wheel being attached, which happens when the spin
            // route saw an initialized wheel.
            target.IsBonus = source.Wheel != null;
        }
    }
}
