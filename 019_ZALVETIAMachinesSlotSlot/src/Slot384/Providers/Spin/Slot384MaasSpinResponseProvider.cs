/*
 * Converts the Slot384 spin model into the engine's SpinResponse. It copies reels, wins, the bet
 * and free-spin counters, and sets fixed async flow flags and an empty feature list.
 */
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.ReelNetAPI.Model;
using ZALVETIA.Machines.Slot.Slot.Slot384.Model;
using Evtero.Ext;
using FreeSpin = ReelsEngine.BaseGame.ReelNetAPI.FreeSpin;

namespace ZALVETIA.Machines.Slot.Slot.Slot384.Providers.Spin
{
    public class Slot384MaasSpinResponseProvider : IProvider<Slot384MaasSpinModel, SpinResponse>
    {
        public SpinResponse ConvertObject(Slot384MaasSpinModel obj)
        {
            var result = new SpinResponse();
            Map(obj, result);
            return result;
        }

        public void Map(Slot384MaasSpinModel source, SpinResponse target)
        {
            target.AsyncFlows = new AsyncFlowModel
            {
                LevelExperience = true,
                ExtraWin = false
            };

            target.ViewReels = source.ViewReels;
            target.WinType = source.WinType.String();
            target.WinLines = source.WinLines;
            target.WinAmount = source.WinAmount;
            // The collapsing win amount mirrors the plain win amount.
            target.CollapsingWinAmount = source.WinAmount;
            target.Bet = new ReelsEngine.BaseGame.ReelNetAPI.Bet
            {
            Value = (int)source.Bet,
            };

            target.CurrentFreeSpins = source.CurrentFreeSpinCount;
            target.TotalFreeSpins = source.TotalFreeSpinCount;
            target.FreeSpinsAmount = source.FreeSpinAccumulatedWin;
            target.FreeSpins = new FreeSpin()
            {
                Count = source.CurrentFreeSpinCount,
                IsBegin = source.IsAnyFreeSpins && (source.CurrentFreeSpinCount == source.TotalFreeSpinCount || source.NewFreeSpinCount > 0)
            };
            // Any newly won spins mark the result as a scatter.
            target.IsScatter = source.NewFreeSpinCount > 0;
            target.Features = new();
        }
    }
}
