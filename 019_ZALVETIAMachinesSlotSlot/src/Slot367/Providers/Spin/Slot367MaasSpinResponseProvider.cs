using System.Collections.Generic;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.ReelNetAPI.Model;
using ZALVETIA.Machines.Slot.Slot.Slot367.Model;
using Evtero.Ext;
using FeatureMessage = ReelsEngine.BaseGame.ReelNetAPI.FeatureMessage;
using FreeSpin = ReelsEngine.BaseGame.ReelNetAPI.FreeSpin;

namespace ZALVETIA.Machines.Slot.Slot.Slot367.Providers.Spin
{
    /// <summary>
    /// Hands the spin model to the engine as its spin response (as 424's): the field, the wins, the bet, the free spins
    /// (begun on their first spin or where the spin won more, those it won) and the re-spins' counter and mode.
    /// </summary>
    public class Slot367MaasSpinResponseProvider : IProvider<Slot367MaasSpinModel, SpinResponse>
    {
        public SpinResponse ConvertObject(Slot367MaasSpinModel obj)
        {
            var result = new SpinResponse();
            Map(obj, result);
            return result;
        }

        public void Map(Slot367MaasSpinModel source, SpinResponse target)
        {
            target.AsyncFlows = new AsyncFlowModel { LevelExperience = true, ExtraWin = false };
            target.ViewReels = source.ViewReels;
            target.WinType = source.WinType.String();
            target.WinLines = source.WinLines;
            target.WinAmount = source.WinAmount;
            target.Bet = new ReelsEngine.BaseGame.ReelNetAPI.Bet { Value = (int)source.Bet };
            target.CurrentFreeSpins = source.CurrentFreeSpinCount;
            target.TotalFreeSpins = source.TotalFreeSpinCount;
            target.FreeSpinsAmount = source.FreeSpinAccumulatedWin;
            target.FreeSpins = new FreeSpin
            {
                Count = source.CurrentFreeSpinCount,
                IsBegin = source.TotalFreeSpinCount > 0 && (source.CurrentFreeSpinCount == source.TotalFreeSpinCount || source.NewFreeSpinCount > 0),
            };
            target.IsScatter = source.NewFreeSpinCount > 0;
            target.NewFreeSpinsCount = source.NewFreeSpinCount;
            target.Features = new List<FeatureMessage>();
            target.ReSpinCount = source.ReSpinCount;
            target.TotalReSpins = source.TotalReSpinCount;
            target.ReSpinModeId = (int)source.RespinMode;
        }
    }
}
